namespace iTunesAnalyze.Entity
{
    /// <summary>
    /// Media kind of a library track (the library's media-kind flags).
    /// </summary>
    public enum ItlMediaType
    {
        Audio = 1,
        Movie = 2,
        Podcast = 4,
        VideoPodcast = 6,
        Audiobook = 8,
        MusicVideo = 32,
        TVShow = 64,
        Ringtone = 16384,
        iTunesUGroup = 2097152,
        iTunesU = 2097153,
        iTunesUVideo = 2097154,
        Books = 4194304,
        /// <summary>
        /// the books category as a whole: e-books and audiobooks
        /// </summary>
        Book = 4194312,
        PDFBooks = 8388608
    }
}
