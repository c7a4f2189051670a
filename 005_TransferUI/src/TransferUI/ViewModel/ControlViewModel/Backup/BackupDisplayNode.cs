/*
 * Backup view nodes: explorer, backup list, functions, and data kinds such as messages, contacts
 * and call history.
 */
namespace TransferUI.ViewModel.ControlViewModel.Backup
{
    public enum BackupDisplayNode
    {
        Explorer,
        BackupList,
        BackupFunctions,
        Message,
        Contacts,
        Note,
        SafariBookmark,
        Calendar,
        VoiceMail,
        App,
        CallHistory,
        SafariHistory,
        Other

    }
}
