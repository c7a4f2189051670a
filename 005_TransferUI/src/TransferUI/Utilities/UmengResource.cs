/*
 * Fixed subject names PC, Device, iCloud and iTunes, exposed both as separate static strings and
 * as DicSubject, a dictionary in which each of the four names maps to itself. The fields are
 * public and not readonly, so any code can reassign them. DicSubject is built once when the class
 * is first used and does not follow later changes to the Simbody strings.
 */
using System.Collections.Generic;

namespace TransferUI.Utilities
{
    public static class UmengResource
    {
        /// <summary>
        /// PC
        /// </summary>
        public static string Simbody_PC = "PC";

        /// <summary>
        /// Device
        /// </summary>
        public static string Simbody_Device = "Device";

        /// <summary>
        /// iCloud
        /// </summary>
        public static string Simbody_iCloud = "iCloud";

        /// <summary>
        /// iTunes
        /// </summary>
        public static string Simbody_iTunes = "iTunes";

        public static Dictionary<string, string> DicSubject = new Dictionary<string, string>
                                                                   {
                                                                       {"iCloud", "iCloud"},
                                                                       {"Device", "Device"},
                                                                       {"iTunes", "iTunes"},
                                                                       {"PC", "PC"}
                                                                   };
    }
}
