/*
 * Defines HarassButtonType with buy-now, try-feature and upgrade button kinds.
 */
namespace TransferUI.ViewModel.ShareViewModel
{
    public enum HarassButtonType
    {
        Buynow,
        TryThisFeature,
        Upgrade        
    }
}
