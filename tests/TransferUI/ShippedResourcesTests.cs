using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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

        /// <summary>
        /// Code built into the program that nothing runs: NoConnectViewModel (nothing creates it),
        /// ToDeviceSelectViewModel (only the left-out LeftMenuDetailViewModel creates it), and the
        /// app export of ExplorerViewModel (the backup page makes it for files only).
        /// </summary>
        private static readonly string[] UnreachedFiles = { "NoConnectViewModel.cs", "ToDeviceSelectViewModel.cs" };
        private static readonly string[] UnreachedKeys = { "Export_id_1", "MenuItem_id_32" };

        [Fact]
        public void EnglishTexts_HoldEveryKeyTheBuiltCodeLooksUp()
        {
            Dictionary<string, string> english = ReadDictionary("Language", "English", "en-US.Resource.xaml");
            // App merges the edition's image and config dictionaries beside the language.
            HashSet<string> editionKeys = new HashSet<string>(Directory.GetFiles(Path.Combine(ProjectFolder, "Resources"), "*.xaml", SearchOption.AllDirectories)
                .SelectMany(f => ReadDictionary(f.Substring(ProjectFolder.Length + 1)).Keys));
            string project = File.ReadAllText(Path.Combine(ProjectFolder, "TransferUI.csproj"));
            HashSet<string> leftOut = new HashSet<string>(Regex.Matches(project, "<Compile Remove=\"([^\"]+)\"").Cast<Match>()
                .Select(m => Path.GetFullPath(Path.Combine(ProjectFolder, m.Groups[1].Value.Replace('\\', Path.DirectorySeparatorChar)))));

            List<string> missing = new List<string>();
            foreach (string file in Directory.GetFiles(ProjectFolder, "*.cs", SearchOption.AllDirectories))
            {
                string relative = file.Substring(ProjectFolder.Length);
                if (leftOut.Contains(Path.GetFullPath(file)) || UnreachedFiles.Contains(Path.GetFileName(file))
                    || relative.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar)
                    || relative.Contains(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar))
                {
                    continue;
                }
                foreach (Match call in Regex.Matches(File.ReadAllText(file), "GetResourceValue\\(\"([^\"]+)\"\\)"))
                {
                    string key = call.Groups[1].Value;
                    if (!english.ContainsKey(key) && !editionKeys.Contains(key) && !UnreachedKeys.Contains(key))
                    {
                        missing.Add(Path.GetFileName(file) + ": " + key);
                    }
                }
            }

            Assert.Empty(missing);
        }
    }
}
