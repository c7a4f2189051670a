// Stand-in for the maker's device library and the device: the voicemails of a device.
using System.Collections.Generic;

namespace CalrivioPodLib.Parsers.Information.Interface
{
    public interface IVoiceMail
    {
        IPod devicePod { get; set; }

        /// <summary>The voicemails of the device; flags 0 gives all of them, other values those with that flag.</summary>
        List<VoiceMail> GetVoicemail(int flags);
    }
}
