// Stand-in for the maker's device library and the device: the results of the running job, shared by the
// job and the window that shows them.
using System.Collections.Generic;

namespace CalrivioPodLib.Transfer.ResultData
{
    public class ResultDataManager
    {
        public const string ReasonFailed = "-1";
        public const string ReasonSkipped = "0";
        public const string ReasonSuccess = "1";

        private static readonly ResultDataManager Instance = new ResultDataManager();

        private readonly List<ResultModel> _failed = new List<ResultModel>();
        private readonly List<ResultModel> _skipped = new List<ResultModel>();
        private readonly List<ResultModel> _succeeded = new List<ResultModel>();

        private ResultDataManager()
        {
        }

        public static ResultDataManager getInstence()
        {
            return Instance;
        }

        /// <summary>The number of items the job was given.</summary>
        public int TotalCount { get; set; }

        public List<ResultModel> FailedCollection
        {
            get { lock (_failed) return new List<ResultModel>(_failed); }
        }

        public List<ResultModel> SkipCollection
        {
            get { lock (_skipped) return new List<ResultModel>(_skipped); }
        }

        public void AddFailedToCollection(string item)
        {
            AddFailedToCollection(item, ReasonFailed);
        }

        public void AddFailedToCollection(string item, string reason)
        {
            lock (_failed)
                _failed.Add(new ResultModel(item, reason));
        }

        public void AddSkipToCollection(string item)
        {
            AddSkipToCollection(item, ReasonSkipped);
        }

        public void AddSkipToCollection(string item, string reason)
        {
            lock (_skipped)
                _skipped.Add(new ResultModel(item, reason));
        }

        public void AddSuccessToCollection(string item)
        {
            lock (_succeeded)
                _succeeded.Add(new ResultModel(item, ReasonSuccess));
        }

        /// <summary>Forgets the results of the last job.</summary>
        public void ReleaseResultData()
        {
            lock (_failed)
                _failed.Clear();
            lock (_skipped)
                _skipped.Clear();
            lock (_succeeded)
                _succeeded.Clear();
            TotalCount = 0;
        }
    }
}
