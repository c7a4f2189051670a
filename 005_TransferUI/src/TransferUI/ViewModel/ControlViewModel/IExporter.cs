/*
 * A contract for counting exportable items and exporting all of them to a PC or to iTunes.
 */
namespace TransferUI.ViewModel.ControlViewModel
{
    public interface IExporter
    {
        int GetExportCount();
        void ExportAllToPc();
        void ExportAllToItunes();
    }
}
