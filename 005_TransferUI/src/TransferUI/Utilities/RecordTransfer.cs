/*
 * Holds the target of the latest transfer that copied at least one item: its serial number, or its
 * drive letter for non-iOS targets, plus a flag that it needs refreshing.
 */
namespace TransferUI.Utilities
{
    /// <summary>
    /// record transfer
    /// </summary>
    public class RecordTransfer
    {
        /// <summary>
        /// source device serial number
        /// </summary>
        string _serialNumber = "";

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        /// <summary>
        /// need refresh iTunes in the next time
        /// </summary>
        bool _isRefresh = false;

        public bool IsRefresh
        {
            get { return _isRefresh; }
            set { _isRefresh = value; }
        }
    }
}
