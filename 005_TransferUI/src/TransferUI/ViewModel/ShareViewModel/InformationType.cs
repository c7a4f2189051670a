/*
 * Defines InformationType, which tells an upgrade message from a harass message.
 */
namespace TransferUI.ViewModel.ShareViewModel
{
    public enum InformationType
    {
        upgrade,
        harass
    }
}
