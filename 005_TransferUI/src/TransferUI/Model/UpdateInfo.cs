/*
 * Plain data holders with no logic: UpdateInfo groups version, release, update-requirement and
 * limit values and carries a list of ReleaseLog entries, each holding detail lines with a language
 * and a URL.
 */
using System;
using System.Collections.Generic;

namespace TransferUI.Model
{
    public class UpdateInfo
    {
        public Version AppVersion { get; set; }
        public string ReleaseTime { get; set; }
        public string ProductName { get; set; }
        public string MinTime { get; set; }
        public bool MustUpdate { get; set; }
        public List<ReleaseLog> ReleaseLogList { get; set; }
        public bool IsTimeLimit { get; set; }
        public int LimitDays { get; set; }
        public int LimitItems { get; set; }
        public UpdateInfo() { }
    }

    public class ReleaseLog
    {
        public List<string> Details { get; set; }
        public string Language { get; set; }
        public string Url { get; set; }
        public ReleaseLog(){}
    }
}
