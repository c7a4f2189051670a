// Stand-in for the maker's device library and the device: writes the list of the device's ringtones as a
// plain XML property list (name, GUID, length and id of each).
using System.Collections.Generic;
using System.Text;
using System.Xml;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Plist
{
    public static class RingtongPlist
    {
        public static void WriteRingtongPlist(string filePath, List<Track> ringtones)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (XmlWriter writer = XmlWriter.Create(filePath, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("plist");
                writer.WriteAttributeString("version", "1.0");
                writer.WriteStartElement("dict");
                writer.WriteElementString("key", "Ringtones");
                writer.WriteStartElement("dict");
                foreach (Track track in ringtones)
                {
                    writer.WriteElementString("key", System.IO.Path.GetFileName(track.FilePath ?? ""));
                    writer.WriteStartElement("dict");
                    writer.WriteElementString("key", "Name");
                    writer.WriteElementString("string", track.GetDisplayName());
                    writer.WriteElementString("key", "GUID");
                    writer.WriteElementString("string", track.GUID ?? track.DBId.ToString("X16"));
                    writer.WriteElementString("key", "Total Time");
                    writer.WriteElementString("integer", track.LengthMilliSeconds.ToString());
                    writer.WriteElementString("key", "PID");
                    writer.WriteElementString("integer", track.DBId.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
    }
}
