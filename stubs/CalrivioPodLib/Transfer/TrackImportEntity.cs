// Stand-in for the maker's device library and the device: a file a caller gives to an import job.
namespace CalrivioPodLib.Transfer
{
    public class TrackImportEntity
    {
        public string FilePath { get; set; }

        public bool IsVideo { get; set; }

        /// <summary>The media kind (MediaType value) the file comes with, when IsContainMediaType.</summary>
        public int MediaTypeInt { get; set; }

        public bool IsContainMediaType { get; set; }

        /// <summary>The media library's record of the file, when it comes from there.</summary>
        public iTunesAnalyze.Entity.Track Track { get; set; }
    }
}
