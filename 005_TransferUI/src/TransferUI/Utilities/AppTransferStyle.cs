/*
 * Selects whether an app transfer covers the app, its documents, or both.
 */
namespace TransferUI.Utilities
{
    public enum AppTransferStyle
    {
        App,
        Docment,
        AppAndDocment
    }
}
