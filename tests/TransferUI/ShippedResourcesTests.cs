using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests.TransferUI
{
    /// <summary>
    /// The resource dictionaries the program ships, read as the files they are (WPF, which loads them
    /// at run time, is not there under Mono).
    /// </summary>
    public class ShippedResourcesTests
    {
        private static readonly string ProjectFolder = Path.GetFullPath(Path.Combine(
            Path.GetDirectoryName(typeof(ShippedResourcesTests).Assembly.Location), "..", "..", "..", "005_TransferUI", "src", "TransferUI"));

        internal static Dictionary<string, string> ReadDictionary(params string[] relativePath)
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            XDocument document = XDocument.Load(Path.Combine(ProjectFolder, Path.Combine(relativePath)));
            return document.Root.Elements().Where(e => e.Attribute(x + "Key") != null)
                .ToDictionary(e => e.Attribute(x + "Key").Value, e => e.Value);
        }

        [Theory]
        [InlineData("AnytranConfig.xaml")]
        [InlineData("PodTransProConfig.xaml")]
        [InlineData("PodTransConfig.xaml")]
        [InlineData("PhoneTransProConfig.xaml")]
        [InlineData("PhoneTransConfig.xaml")]
        public void EditionConfig_HoldsWhatAppReads_AndAddressesThisMachineOnly(string file)
        {
            Dictionary<string, string> config = ReadDictionary("Resources", "Config", file);

            Assert.Equal("false", config["IsAffiliate"]);
            Assert.Equal("false", config["IsCustomVersion"].ToLower());
            Convert.ToBoolean(config["IsProProduct"]);
            Assert.False(string.IsNullOrEmpty(config["Product_Version"]));
            Assert.False(string.IsNullOrEmpty(config["Product_ReleaseDate"]));
            foreach (KeyValuePair<string, string> url in config.Where(c => c.Key.EndsWith("_Url", StringComparison.OrdinalIgnoreCase)))
            {
                string address = string.Format(url.Value, "com", "product", "1.0.0");
                Uri uri;
                if (Uri.TryCreate(address, UriKind.Absolute, out uri) && uri.Scheme.StartsWith("http"))
                {
                    Assert.Equal("127.0.0.1", uri.Host);
                }
            }
        }
    }
}
