using System;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
namespace TransferUI.Utilities
{
    #region enum辅助类
    /// <summary>
    /// Timing Enum ,Mainwindow Control
    /// </summary>
    public enum TimingEnum
    {
        /// <summary>
        /// .bootcamp LoadedEvent
        /// </summary>
        Startup=0,
        /// <summary>
        /// When Help =?
        /// </summary>
        PrepareT=1,
        /// <summary>
        /// when xapp.Activated
        /// </summary>
        AfterT=2
    }
    #endregion
}
