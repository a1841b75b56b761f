/*
 * Identifies each kind of recoverable data with an explicit integer code, covering notes, calls,
 * contacts, messages, browser data, calendars, media, app files and three chat apps, several of
 * which pair with an Attach member for their attachments.
 */
namespace RecoveryBLL.RecoveryData
{
    public enum RecoveryDataEnum
    {
        /// <summary>
        /// Values run from 0 to 30 with no gaps, and changing one changes which kind a stored
        /// integer maps to.
        /// </summary>
        Note = 0,
        NoteAttach = 1,
        CallHistory = 2,
        Contact = 3,
        Message = 4,
        MessageAttach = 5,
        Bookmark = 6,
        SafariHistory = 7,
        Calendar = 8,
        Reminder = 9,
        VoiceMail = 10,
        Photos = 11,
        Thumbnail = 12,
        PhotoVideos = 13,
        VoiceMemo = 14,
        iBook = 15,
        Ringtone = 16,
        Music = 17,
        Video = 18,
        AudioBook = 19,
        Playlist = 20,
        AppDocument = 21,
        AppPhotos = 22,
        AppAudio = 23,
        AppVideo = 24,
        WhatsApp = 25,
        WhatsAppAttach = 26,
        Line = 27,
        LineAttach = 28,
        Kik = 29,
        KikAttach = 30,
    }
}
