/*
 * Compares the major and minor parts of two dotted version strings, reporting whether the source
 * is not newer than the target.
 */
using System;
using System.Xml.Serialization;

namespace BackupLibrary
{
	public static class Utils
	{

        /// <summary>
        /// Null when either string is empty; otherwise true when the source's major.minor is at or
        /// below the target's, e.g. 10.3 vs 11.0 or 12.1.2 vs 12.1, and false for 12.4 vs 12.1.
        /// </summary>
        public static bool? CheckCloneIsHighToLow(string sourceVersion, string targetVersion)
        {
            if (string.IsNullOrEmpty(sourceVersion))
            {
                return null;
            }
            if (string.IsNullOrEmpty(targetVersion))
            {
                return null;
            }
            int sorceMajor = Convert.ToInt32(sourceVersion.Split('.')[0]);
            int tardetMajor = Convert.ToInt32(targetVersion.Split('.')[0]);
            bool result = false;
            if (sorceMajor > tardetMajor)
            {
                result = false;
            }
            else if (sorceMajor < tardetMajor)
            {
                result = true;
            }
            else
            {
                // Reached only when the majors tie; a one-part string such as 12 is read as 12.0.
                Version souceVer = new Version(sourceVersion.Contains(".") ? sourceVersion : sourceVersion + ".0");
                Version targetVer = new Version(targetVersion.Contains(".") ? targetVersion : targetVersion + ".0");
                if (souceVer.Minor == targetVer.Minor)
                {
                    result = true; //isn't support sync backup
                }
                else if (souceVer.Minor < targetVer.Minor)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
	}
}
