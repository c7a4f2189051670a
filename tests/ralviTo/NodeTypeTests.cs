using System.Collections.Generic;
using System.Linq;
using CalrivioPodLib.CPod;
using ralviTo.Classes;
using SymeVex.TreeModel;
using Tests.ToolsHelper;
using Tests.TransferUI;
using Xunit;

namespace Tests.ralviTo
{
    /// <summary>
    /// The category nodes ralviTo's main window hangs under a device, for a stand-in device of
    /// each family.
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
        [InlineData("DCM-IPHONE", "AllMedia,Music,Movies,TVShow,MusicVideo,PodCasts,iTunesU,iBooks,Audiobook,Ringtone,VoiceMemos")]
        [InlineData("DCM-IPAD", "AllMedia,Music,Movies,TVShow,MusicVideo,PodCasts,iTunesU,iBooks,Audiobook,VoiceMemos")]
        [InlineData("DCM-CLASSIC", "AllMedia,Music,Movies,TVShow,MusicVideo,PodCasts,iTunesU,Audiobook")]
        [InlineData("DCM-SHUFFLE", "AllMedia,Music,Audiobook")]
        public void DeviceGetsTheCategoriesOfItsFamily(string serial, string categories)
        {
            SoftwareInfoTests.StartAs("PhoneTrans", false);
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
    }
}
