// Stand-in for the maker's device library and the device: value types of track records.
namespace CalrivioPodLib
{
    public static class DataTypes
    {
        /// <summary>A track's play length.</summary>
        public class IPodTrackLength
        {
            public IPodTrackLength(uint milliSeconds)
            {
                MilliSeconds = milliSeconds;
            }

            public uint MilliSeconds { get; private set; }

            public uint Seconds
            {
                get { return MilliSeconds / 1000; }
            }
        }

        /// <summary>A track's file size.</summary>
        public class IPodTrackSize
        {
            public IPodTrackSize(uint byteCount)
            {
                ByteCount = byteCount;
            }

            public uint ByteCount { get; private set; }

            /// <summary>The size in megabytes, as text with two decimals.</summary>
            public string TrackSizeMB
            {
                get { return (ByteCount / 1024d / 1024d).ToString("F2"); }
            }
        }
    }
}
