/*
 * Enumerates five use modes, with None meaning no particular mode.
 */
namespace TransferUI.ViewModel
{
    public enum UseTypeEnum
    {
        toDevice,
        toiTunes,
        iWizard,
        iTunesLib,
        None
    }
}
