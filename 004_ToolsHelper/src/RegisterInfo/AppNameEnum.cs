namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// Edition names; SoftwareInfo keys the registration ini section by them. The first name is no
    /// edition SoftwareInfo knows, so a program name that matches none keeps its flags unset.
    /// </summary>
    public enum AppNameEnum
    {
        calrivio_phone_manager,
        AnyTrans,
        AnyTrans_Pro,
        PhoneTrans,
        PhoneTrans_Pro,
        PhoneTransPro,
        PodTrans,
        PodTrans_Pro,
        PodTransPro,
        PhoneBrowse,
        BrowserApp,
        GoTransfer,
        Mini,
        PhoneTranfer,
        PhoneTranferPro,
        PodTransfer,
        PodTransferPro,
        Podktransfer,
        SuperContactManager,
        iPhoneSoft,
        iPhoneTrans,
        iPodTrans
    }
}
