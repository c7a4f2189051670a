/*
 * Defines TransferType with Import, Export and ToDevice values.
 */
namespace TransferUI.ViewModel.ShareViewModel
{
    public enum TransferType
    {
        Import,
        Export,
        ToDevice
    }
}
