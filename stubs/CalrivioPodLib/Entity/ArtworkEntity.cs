// Stand-in for the maker's device library and the device: a stored artwork picture of a track (a file of the device).
namespace CalrivioPodLib.Entity
{
    public class ArtworkEntity
    {
        /// <summary>Path of the picture relative to the device folder.</summary>
        public string FilePath { get; set; }
    }
}
