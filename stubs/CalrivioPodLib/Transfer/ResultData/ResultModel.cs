// Stand-in for the maker's device library and the device: one item of a job's result list.
namespace CalrivioPodLib.Transfer.ResultData
{
    public class ResultModel
    {
        public ResultModel(string resultMessage, string reason)
        {
            ResultMessage = resultMessage;
            Reason = reason;
        }

        /// <summary>The item (file or record name).</summary>
        public string ResultMessage { get; private set; }

        /// <summary>"-1" failed, "0" skipped, "1" done, or a message key of the caller's resources.</summary>
        public string Reason { get; private set; }
    }
}
