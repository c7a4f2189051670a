/*
 * Defines SettingType, which names transcoding, setting, ringtone and back choices.
 */
using System.IO.Ports;
using System.Windows;
using Microsoft.Win32;
using TransferUI.View.Windows;
using CalrivioPodLib;

namespace TransferUI.ViewModel
{  
    /// <summary>
    /// SettingType
    /// </summary>
    public enum SettingType
    {
        TransCoding,
        Setting,
        RingTones,
        Back
    }

 
}
