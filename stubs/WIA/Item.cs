// Stand-in for the Windows camera COM API (WIA automation): one picture of a camera, a file of its DCIM folder.
using System.IO;

namespace WIA
{
    public class Item
    {
        internal Item(string fullPath)
        {
            FullPath = fullPath;
        }

        internal string FullPath { get; private set; }

        /// <summary>The picture's file name.</summary>
        public string Name
        {
            get { return Path.GetFileName(FullPath); }
        }
    }
}
