// Stand-in for the maker's device library and the device: one stored picture of a track's artwork
// (the stand-in keeps the picture as a plain image file in the device folder).
using System.Drawing;
using System.IO;

namespace CalrivioPodLib.Parsers.Artwork
{
    public class IPodImageFormat
    {
        private readonly string _file;

        internal IPodImageFormat(string file)
        {
            _file = file;
            using (Image image = Image.FromFile(file))
                Width = (uint)image.Width;
        }

        public uint Width { get; private set; }

        public Bitmap LoadFromFile()
        {
            using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(_file)))
            using (Bitmap image = new Bitmap(stream))
                return new Bitmap(image);
        }
    }
}
