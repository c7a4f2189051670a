/*
 * Result kinds Clone, Merge and Other, with Clone as the zero default.
 */
namespace TransferUI.ViewModel.WindowViewModel
{
    public enum ResultEnum
    {
        Clone,
        Merge,
        Other
    }
}
