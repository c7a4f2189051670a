using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BackupLibrary;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.Backup;
using CalrivioPodLib.Parsers.Information.Factory;
using CalrivioPodLib.Parsers.Information.Interface;
using CalrivioPodLib.Parsers.Information.Model;
using Tests.ToolsHelper;
using Tests.TransferUI.Apps;
using TransferUI.Utilities;
using TransferUI.ViewModel.ControlViewModel.Backup;
using Xunit;
using F = Tests.BackupLibrary.BackupFixture;

namespace Tests.TransferUI.Backup
{
    /// <summary>
    /// A device backed up, its backup merged with another and restored, as MergeViewModel does it, then read
    /// as the device's pages read it; a device restarted (as after a media restore) and shut down. The backups
    /// go to the run's own app data folder and the devices are watched, which is why these tests run on their own.
    /// </summary>
    [Collection("SoftwareInfo")]
    public class DeviceRestoreTests : IClassFixture<AppsDeviceFixture>
    {
        private readonly AppsDeviceFixture _device;

        public DeviceRestoreTests(AppsDeviceFixture device)
        {
            _device = device;
            Assert.True(Directory.Exists(ToolsHelperTestEnv.Root));
        }

        private static void Run(DeviceBackUp job)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            job.ProgressCompleteEvent += () => done.Set();
            job.ProgressErrorEvent += (messID, parms) => Assert.True(false, messID);
            job.PrepareBackUp();
            Assert.True(done.WaitOne(20000));
        }

        [Fact]
        public void NotesMergedIntoTheDeviceShowOnItsNotesPage()
        {
            IPod pod = _device.AddDevice("RESTORE-1");
            string id = pod.DeviceInfo.SerialNumberForHashing;
            IServiceNote notes = InformationFactory.CreateServiceNote();
            notes.devicePod = pod;
            using (F f = new F())
            {
                // The device's note, in its database and on its notes page; the source backup's note.
                foreach (string backup in new[] { f.A, f.B })
                {
                    f.Create(backup, F.Notes, "insert into Z_PRIMARYKEY values(7, 'Note', 0, 1), (8, 'NoteBody', 0, 1)", "insert into ZSTORE values(1, 'LOCAL_NOTES_STORE')",
                        "insert into ZNOTE(Z_PK, Z_ENT, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZGUID, ZTITLE) values(1, 7, 1, 1, 5.0, 6.0, 'g" + backup + "', '" + (backup == f.A ? "from A" : "on the device") + "')",
                        "insert into ZNOTEBODY(Z_PK, Z_ENT, ZOWNER, ZCONTENT) values(1, 8, 1, 'body')");
                }
                Directory.CreateDirectory(Path.Combine(_device.Root, "RESTORE-1", "Library", "Notes"));
                File.Copy(Path.Combine(f.B, F.Notes), Path.Combine(_device.Root, "RESTORE-1", "Library", "Notes", "notes.sqlite"));
                notes.InsertNotes(new List<Note> { new Note { Subject = "on the device", Content = "body" } });

                // MergeViewModel: the target is backed up, the chosen kinds of the source merged into its backup, and it is restored.
                Run(new DeviceBackUp(id, PipeType.Backup));
                TreeViewItemModel target = TreeViewItemModel.CreateBackupItem(Path.Combine(ToolsHelperView.GetBackupFolderPath(), id));
                CloneBaseModel baseModel = new CloneBaseModel();
                baseModel.SourceBackupPath = f.A;
                baseModel.TargetBackupPath = target.BackupFolderPath;
                baseModel.SourceIOSVersion = "7.1";
                baseModel.TargetIOSVersion = target.IosVersion;
                baseModel.SelectedBackupDBs = new List<BackupDataBaseEnum> { BackupDataBaseEnum.Note };
                baseModel.IsBothIphone = true;
                baseModel.AppKeys = new List<string>();
                new DBMergeTool().CopyDBWhileMergeData(baseModel);
                Run(new DeviceBackUp(id, PipeType.Restore));

                // NoteViewModel lists the device's notes.
                Assert.Equal(new[] { "from A", "on the device" }, notes.QueryNotes().Select(n => n.Subject).OrderBy(s => s));
            }
        }

        [Fact]
        public void RestartedDeviceComesBackAndShutDownDeviceStaysAway()
        {
            IPod pod = _device.AddDevice("RESTART-1");
            List<string> events = new List<string>();
            CIPodConnect.DeviceDisconnectedHandlder gone = (sender, e) => { lock (events) events.Add("off " + sender); };
            CIPodConnect.IPodCreatedFinishedEventHander back = serial => { lock (events) events.Add("on " + serial); };
            // Only the devices of this test come and go while it runs (the fixture's own stays).
            CIPodConnect.GetInstance().OnIPodDisconnected += gone;
            CIPodConnect.GetInstance().OnIPodCreatedFinished += back;
            try
            {
                // DeviceManageViewModel.RebootDevice
                pod.iPhoneObject.InitRestartDeviceSpringBoard(true);
                pod.iPhoneObject.CloseRestartDeviceconnect();
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count == 2; }, 20000));
                IPod restarted = CIPodManager.getInstence().GetCIPodByKey("RESTART-1");
                Assert.NotSame(pod, restarted);

                // DeviceManageViewModel.ShutDownDevice; a device plugged in later is found, the one shut down is not.
                restarted.iPhoneObject.InitRestartDeviceSpringBoard(false);
                restarted.iPhoneObject.CloseRestartDeviceconnect();
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count == 3; }, 20000));
                Assert.NotNull(_device.AddDevice("RESTART-2"));
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count == 4; }, 20000));
                lock (events)
                    Assert.Equal(new[] { "off RESTART-1", "on RESTART-1", "off RESTART-1", "on RESTART-2" }, events);
            }
            finally
            {
                CIPodConnect.GetInstance().OnIPodDisconnected -= gone;
                CIPodConnect.GetInstance().OnIPodCreatedFinished -= back;
            }
        }
    }
}
