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

            public int Seconds
            {
                get { return (int)(MilliSeconds / 1000); }
            }
        }

        /// <summary>A track's file size.</summary>
        public class IPodTrackSize
        {
            public IPodTrackSize(long byteCount)
            {
                ByteCount = byteCount;
            }

            public long ByteCount { get; private set; }

            public double TrackSizeMB
            {
                get { return ByteCount / 1024d / 1024d; }
            }
        }
    }
}
