// Stand-in for the maker's device library and the device: the media kind of a track. Names that callers use
// for the same kind share its value.
namespace CalrivioPodLib.Parsers.iTunesDB
{
    public enum MediaType
    {
        eNotSupport = -2,
        eunknown = -1,
        AudioVideo = 0,
        AudioAndVideo = AudioVideo,
        Audio = 0x1,
        Audia = Audio,
        Music = Audio,
        Video = 0x2,
        Movie = Video,
        VideoFormiTunesLib = Video,
        Podcast = 0x4,
        PodcastSecond = Podcast,
        VideoPodcast = 0x6,
        AudioBook = 0x8,
        Audiobook = AudioBook,
        Audiobooks = AudioBook,
        MusicVideo = 0x20,
        TVShow = 0x40,
        MusicVideoTVShow = 0x60,
        Ringtone = 0x4000,
        iTunesUType = 0x10000,
        ITunesU = iTunesUType,
        iTunesUAudioType = 0x10001,
        ITunesUAudio = iTunesUAudioType,
        iTunesUVideoType = 0x10002,
        ITunesUVideo = iTunesUVideoType,
        VoiceMemo = 0x100000,
        Voice = VoiceMemo,
        Book = 0x400000,
        EpubBook = Book,
        eBooks = Book,
        EBook = Book,
        iBook1 = Book,
        E_Libbook = Book,
        Pdf = 0x800000,
        PdfBook = Pdf,
        iBook2 = Pdf,
        photo = 0x1000000,
        ePhoto = photo,
        HighQualityPhoto = photo
    }
}
