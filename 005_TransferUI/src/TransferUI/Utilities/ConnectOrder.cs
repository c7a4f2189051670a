/*
 * Two ordering choices, Time and Connect, with Time as the zero default.
 */
namespace TransferUI.Utilities
{
    public enum ConnectOrder
    {
        Time,
        Connect
    }
}
