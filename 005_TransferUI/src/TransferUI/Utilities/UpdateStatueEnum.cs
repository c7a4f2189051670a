using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TransferUI.Utilities
{
    public enum UpdateStatueEnum
    {
        /// <summary>
        /// Success And no need to update
        /// </summary>
        Success = 0,
        /// <summary>
        /// failed,Means Old Version
        /// </summary>
        Failed = 1,
        /// <summary>
        /// No Network 
        /// </summary>
        NoNetwork = 2,
        /// <summary>
        /// Server Respond Error
        /// </summary>
        ServerRespondError = 3,
        /// <summary>
        /// Network Not permit access
        /// </summary>
        NetworkNotAllowAccess = 4,
         /// <summary>
        /// BadRequest
        /// </summary>
        BadRequest = 5
    }
}
