/*
 * The kinds of backup database that merge and clone work on, under every spelling their callers
 * use: the merge's own switch names Contacts/Notes while the merge window passes Contact/Note, and
 * the clone window has its own names (Safari, Calendars, Calls, Sms, Voicemail, ...). Each
 * spelling is a kind of its own, so a result reported back carries the name its caller gave.
 */
namespace BackupLibrary
{
    public enum BackupDataBaseEnum
    {
        Message,
        Contacts,
        Contact,
        Notes,
        Note,
        CallHistory,
        Calendar,
        VoiceMail,
        Bookmarks,
        Safari,
        Calendars,
        Calls,
        Sms,
        Voicemail,
        CameraRoll,
        KBook,
        KVocabulary,
        KNewSpapers
    }
}
