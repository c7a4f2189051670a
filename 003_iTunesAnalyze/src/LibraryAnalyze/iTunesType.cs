namespace iTunesAnalyze.LibraryAnalyze
{
    /// <summary>
    /// Distinguished kinds of the library's built-in playlists (Playlist.Distinguishedkind).
    /// </summary>
    public enum iTunesType
    {
        MoviesList = 2,
        VideoList = 3,
        Music = 4,
        Books = 5,
        AudioBooks = 6,
        Podcasts = 10,
        iTunesU = 31
    }
}
