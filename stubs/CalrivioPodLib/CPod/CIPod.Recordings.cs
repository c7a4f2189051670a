// Stand-in for the maker's device library and the device: the device's voice memos (Records/recordings.xml and their files).
using System.Collections.Generic;
using CalrivioPodLib.Parsers.Recordings;
using IPhoneConnector;

namespace CalrivioPodLib.CPod
{
    public partial class CIPod
    {
        public List<RecordingEntry> GetRecordingList(IPhone phone)
        {
            return DeviceFolder.LoadRecords<RecordingEntry>(DeviceRoot, DeviceFolder.KindRecordings);
        }

        /// <summary>Deletes voice memos (key Z_PK, value path): their files and records. Returns how many were deleted.</summary>
        public int DeleteRecordingItem(IPhone phone, Dictionary<int, string> items)
        {
            List<RecordingEntry> records = DeviceFolder.LoadRecords<RecordingEntry>(DeviceRoot, DeviceFolder.KindRecordings);
            int deleted = records.RemoveAll(r => items.ContainsKey(r.Z_PK));
            foreach (string path in items.Values)
                DeviceFolder.DeleteFile(DeviceRoot, path);
            DeviceFolder.SaveRecords(DeviceRoot, DeviceFolder.KindRecordings, records);
            return deleted;
        }
    }
}
