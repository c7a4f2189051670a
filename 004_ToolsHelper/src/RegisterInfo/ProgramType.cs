namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// Licence type of the running copy: Free needs no registration, Charge is the paid edition;
    /// Gifts and Giveaway are the other licence types of the keygen table, and the rest are the
    /// kinds of build the programs tell apart.
    /// </summary>
    public enum ProgramType
    {
        Free,
        Charge,
        Gifts,
        Giveaway,
        eFree,
        EXPRESS,
        Android,
        Mac,
        PortableOEM,
        TransferPlus,
        AirPodTrans,
        PodTransNew,
        TapNaviiMobie
    }
}
