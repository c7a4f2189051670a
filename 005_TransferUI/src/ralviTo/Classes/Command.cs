/*
 * Declares the option sets shared across the program. These cover the six directions a transfer
 * can take between computer, device and iTunes, the kind of update meant, the list control a
 * delete acts on, and where an export goes. They also cover the buttons, icon, layout and result
 * of the custom confirm dialog, and the single-or-all border choice.
 */
namespace ralviTo.Classes
{
    /// <summary>
    /// Each member names the source first and the destination second.
    /// </summary>
    public enum TransferDirection
    {
        /// <summary>
        /// 从电脑到i设备
        /// </summary>
        ComputerToDevice,
        /// <summary>
        /// 从i设备到电脑
        /// </summary>
        DeviceToComputer,
        /// <summary>
        /// 从电脑到iTunes
        /// </summary>
        ComputerToiTunes,
        /// <summary>
        /// 从iTunes到电脑
        /// </summary>
        iTunesToComputer,
        /// <summary>
        /// 从i设备到iTunes
        /// </summary>
        DeviceToiTunes,
        /// <summary>
        /// 从iTunes到i设备
        /// </summary>
        iTunesToDevice,
    }
    public enum UpdateProductType
    {
        /// <summary>
        /// IOS类型
        /// </summary>
        IOS,
        /// <summary>
        /// iTunes类型
        /// </summary>
        iTunes
    }

    public enum DeleteObject
    { 
        ListBox,
        DataGrid
    }
    public enum ExportType
    {
        /// <summary>
        /// 导入到pc
        /// </summary>
        ExportPC,
        /// <summary>
        /// 导入到iTunes
        /// </summary>
        ExportiTunes
    }
    public enum BorderSelect
    {
        Alone,
        All
    }
    public enum ConfirmButton
    {
        OK,
        OKCancel,
        YesNo,
        RetryCancel
    }
    public enum ConfirmIcon
    {
        Error,
        Information,
        Question,
        Warning,
        None
    }
    public enum ConfirmStyle
    {
        Tips,
        TipsAndTitle,
        TipsTitleAndButton,
        StyleAll,
        NoButton
    }
    /// <summary>
    /// There are three results, one for each of OK, Cancel and Retry.
    /// </summary>
    public enum CustomDialogResult
    {
        OnOk,
        OnCancel,
        OnRetry
    }
}
