// Stand-in for the maker's device library and the device: writes the XML property lists a backup folder holds.
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace CalrivioPodLib.Parsers.Backup
{
    internal static class PlistText
    {
        /// <summary>An XML plist of a dictionary whose values are strings, bools, dates or dictionaries of the same.</summary>
        public static string Write(IDictionary<string, object> values)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            text.AppendLine("<!DOCTYPE plist PUBLIC \"-//Apple//DTD PLIST 1.0//EN\" \"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">");
            text.AppendLine("<plist version=\"1.0\">");
            WriteDict(text, values, "");
            text.AppendLine("</plist>");
            return text.ToString();
        }

        private static void WriteDict(StringBuilder text, IDictionary<string, object> values, string indent)
        {
            text.AppendLine(indent + "<dict>");
            foreach (KeyValuePair<string, object> pair in values)
            {
                text.AppendLine(indent + "\t<key>" + SecurityElement.Escape(pair.Key) + "</key>");
                object value = pair.Value;
                if (value is bool)
                    text.AppendLine(indent + "\t" + ((bool)value ? "<true/>" : "<false/>"));
                else if (value is DateTime)
                    text.AppendLine(indent + "\t<date>" + ((DateTime)value).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "</date>");
                else if (value is IDictionary<string, object>)
                    WriteDict(text, (IDictionary<string, object>)value, indent + "\t");
                else
                    text.AppendLine(indent + "\t<string>" + SecurityElement.Escape(Convert.ToString(value ?? "")) + "</string>");
            }
            text.AppendLine(indent + "</dict>");
        }
    }
}
