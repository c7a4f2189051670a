using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using CalrivioPodLib.CPod;
using ralviTo.Classes;
using ralviTo.Classes.ResManager;
using SymeVex.TreeModel;
using Tests.ToolsHelper;
using Tests.TransferUI;
using Xunit;

namespace Tests.ralviTo
{
    /// <summary>
    /// The category nodes ralviTo's main window hangs under a device, for a stand-in device of
    /// each family and the editions' features.
    /// </summary>
    [Collection("SoftwareInfo")]
    public class NodeTypeTests : IClassFixture<DeviceFamilyFixture>
    {
        private readonly DeviceFamilyFixture _devices;

        public NodeTypeTests(DeviceFamilyFixture devices)
        {
            _devices = devices;
        }

        [Theory]
        [InlineData("PhoneTrans", "DCM-IPHONE", "AllMedia,Music,Movies,TVShow,MusicVideo,PodCasts,iTunesU,iBooks,Audiobook,Ringtone,VoiceMemos,FileSystem,Applications,Storage")]
        [InlineData("PhoneTrans", "DCM-IPAD", "AllMedia,Music,Movies,TVShow,MusicVideo,PodCasts,iTunesU,iBooks,Audiobook,VoiceMemos,FileSystem,Applications,Storage")]
        [InlineData("PhoneTrans", "DCM-CLASSIC", "AllMedia,Music,Movies,TVShow,MusicVideo,PodCasts,iTunesU,Audiobook")]
        [InlineData("PhoneTrans", "DCM-SHUFFLE", "AllMedia,Music,Audiobook")]
        // An edition without apps, and an iPod touch, which connects as an iPod, get no Applications node.
        [InlineData("PodTransPro", "DCM-IPHONE", "AllMedia,Music,Movies,TVShow,MusicVideo,PodCasts,iTunesU,iBooks,Audiobook,Ringtone,VoiceMemos,FileSystem,Storage")]
        [InlineData("AnyTrans", "DCM-TOUCH", "AllMedia,Music,Movies,TVShow,MusicVideo,PodCasts,iTunesU,iBooks,Audiobook,VoiceMemos,FileSystem,Storage")]
        public void DeviceGetsTheCategoriesOfItsFamilyAndEdition(string edition, string serial, string categories)
        {
            SoftwareInfoTests.StartAs(edition, edition.EndsWith("Pro"));
            CIPod pod = CIPodManager.getInstence().GetCIPodByKey(serial);
            Assert.NotNull(pod);

            List<PropertyNodeItem> nodes = NodeType.BindingGenre(serial, pod, "NoDevice");

            Assert.Equal(categories, string.Join(",", nodes.Select(n => n.KeyName.Replace("Category_", ""))));
            // Each node is a first-level child of the device, named and drawn from the resources.
            Assert.All(nodes, n =>
            {
                Assert.Equal(serial, n.DeviceIndentify);
                Assert.Equal(1, n.Depth);
                Assert.False(string.IsNullOrEmpty(n.DisplayName));
                Assert.Matches("^/Resource/Image/Tree/[a-z_]+\\.png$", n.Icon);
            });
            Assert.Equal("Music", nodes.Single(n => n.KeyName == "Category_Music").DisplayName);
        }

        [Theory]
        [InlineData("DCM-IPHONE")]
        [InlineData("DCM-IPAD")]
        [InlineData("DCM-TOUCH")]
        [InlineData("DCM-CLASSIC")]
        [InlineData("DCM-NANO")]
        [InlineData("DCM-SHUFFLE")]
        public void TheDeviceInfoPageFindsTheImageOfTheDeviceFamily(string serial)
        {
            CIPod pod = CIPodManager.getInstence().GetCIPodByKey(serial);

            // DeviceInfoPage looks the image up by the family's name and loads ../Resource{path}.
            string path = ResourceHelper.getInstence().GetIconKeyValues(pod.DeviceInfo.Family.ToString());

            Assert.NotNull(path);
            List<string> shipped = new List<string>();
            using (ResourceReader reader = new ResourceReader(typeof(NodeType).Assembly.GetManifestResourceStream("ralviTo.g.resources")))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    shipped.Add((string)entry.Key);
                }
            }
            Assert.Contains(("resource" + path).ToLowerInvariant(), shipped);
        }
    }
}
