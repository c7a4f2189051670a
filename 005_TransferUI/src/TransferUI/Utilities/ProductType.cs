namespace TransferUI.Utilities
{
    /// <summary>
    /// The product family codes of SoftwareInfo.GetProductType.
    /// </summary>
    public enum ProductType
    {
        iPodManager = 0,
        PhoneTransData = 1,
        PodTrans = 2
    }
}
