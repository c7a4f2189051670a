// Stand-in for the maker's device library and the device: the categories of a device's content.
namespace CalrivioPodLib.CommonEnum
{
    public enum Nodes
    {
        Default,
        Root,
        AllFile,
        Music,
        Movies,
        MusicVideos,
        TvShows,
        PodCasts,
        Audiobook,
        iTunesU,
        Ringtones,
        Tones,
        VoiceMemos,
        Playlists,
        iBooks,
        photos,
        Applications,
        Celleroat,
        MediaMusic,
        MediaMovies,
        MediaVideo,
        MediaPodcast,
        MediaVideoPodcast,
        MediaAudioBook,
        MediaBooks,
        MediaiTunesU,
        MediaVoiceMemo,
        MediaPurchased
    }
}
