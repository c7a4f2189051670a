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

        /// <summary>The caller's own record of the file (e.g. its media library track).</summary>
        public object Track { get; set; }
    }
}
