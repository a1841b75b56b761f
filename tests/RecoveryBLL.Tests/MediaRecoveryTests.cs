/*
 * Checks how MediaRecovery copies ringtones, music tracks, playlists and books from a phone folder
 * into the per-type export folder, and what it records in TotalCount, SuccessCount, FailureCount
 * and the progress events. Each test makes a fresh export folder and a fresh phone folder, and
 * places files at device paths with PhoneTestHelp.Put. It then hands an iPhone over that folder to
 * one StartRecovery method and inspects the files written and the counts. NewExportFolder runs
 * first in each test so that the files checked are only those this recovery wrote.
 */
using DeviceConnector;
using ICSharpCode.SharpZipLib.Zip;
using RecoveryBLL.RecoveryData;
using RecoveryBLL.RecoveryData.Media;
using SqliteDAO.Model.MediaModel;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class MediaRecoveryTests
    {
        [Fact]
        public void StartRecoveryRingtoneCopiesRingtonesWithAPath()
        {
            ExportScratch.NewExportFolder();
            string phone = TestBackup.NewFolder();
            PhoneTestHelp.Put(phone, "/iTunes_Control/Ringtones/QWER.m4r", "tone");
            // The constructor gets null here; the phone reaches the recovery through each Start
            // method's first argument instead.
            MediaRecovery recovery = new MediaRecovery(null);
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += p => progress.Add(p);
            // Only the first ringtone has a FilePath; the second is passed over without being
            // counted at all, which is why the counts below come out (1, 1, 0) rather than showing
            // a failure.
            List<RingtoneModel> items = new List<RingtoneModel>
            {
                new RingtoneModel { Name = "My Tone.m4r", FilePath = "/iTunes_Control/Ringtones/QWER.m4r" },
                new RingtoneModel { Name = "No Path.m4r" },
            };

            Assert.True(recovery.StartRecoveryRingtone(new iPhone(phone), items, RecoveryDataEnum.Ringtone));

            // The copy is named by the model's Name, not by the device file name QWER.m4r.
            Assert.Equal("tone", File.ReadAllText(ExportFolder.TypeFolder(RecoveryDataEnum.Ringtone, "My Tone.m4r")));
            // Exactly one file in the ringtone folder shows that the item without a path wrote
            // nothing.
            Assert.Single(Directory.GetFiles(ExportFolder.TypeFolder(RecoveryDataEnum.Ringtone)));
            Assert.Equal((1, 1, 0), ((int)recovery.TotalCount, recovery.SuccessCount, recovery.FailureCount));
            // With one counted ringtone there is a single progress report, 1 of 1, which is 100.0.
            Assert.Equal(new[] { 100.0 }, progress);
        }

        [Fact]
        public void StartRecoveryMediaNamesTracksByTitleWithTheDeviceExtension()
        {
            ExportScratch.NewExportFolder();
            string phone = TestBackup.NewFolder();
            PhoneTestHelp.Put(phone, "/iTunes_Control/Music/F00/ABCD.mp3", "song");
            PhoneTestHelp.Put(phone, "/iTunes_Control/Music/F01/EFGH.mp3", "song 2");
            MediaRecovery recovery = new MediaRecovery(null);
            // Two tracks share the title Song, and the third points at a file that was never put
            // on the phone.
            List<TrackFromSqlite> items = new List<TrackFromSqlite>
            {
                new TrackFromSqlite { Title = "Song", FilePath = "/iTunes_Control/Music/F00/ABCD.mp3" },
                new TrackFromSqlite { Title = "Song", FilePath = "/iTunes_Control/Music/F01/EFGH.mp3" },
                new TrackFromSqlite { Title = "Gone", FilePath = "/iTunes_Control/Music/F02/GONE.mp3" },
            };

            Assert.True(recovery.StartRecoveryMedia(new iPhone(phone), items, RecoveryDataEnum.Music));

            // The export name is the Title plus the extension of the device path, here .mp3; the
            // second Song gets a -1 suffix instead of overwriting the first.
            Assert.Equal("song", File.ReadAllText(ExportFolder.TypeFolder(RecoveryDataEnum.Music, "Song.mp3")));
            Assert.Equal("song 2", File.ReadAllText(ExportFolder.TypeFolder(RecoveryDataEnum.Music, "Song-1.mp3")));
            // A path that is not on the phone copies nothing and counts as failed.
            Assert.False(File.Exists(ExportFolder.TypeFolder(RecoveryDataEnum.Music, "Gone.mp3")));
            // All three tracks have a FilePath, so all three count toward the total: two copies
            // succeed and the missing one fails, giving (3, 2, 1).
            Assert.Equal((3, 2, 1), ((int)recovery.TotalCount, recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void StartRecoveryPlaylistCopiesEachPlaylistIntoItsOwnFolder()
        {
            ExportScratch.NewExportFolder();
            string phone = TestBackup.NewFolder();
            PhoneTestHelp.Put(phone, "/iTunes_Control/Music/F00/A.m4a", "a");
            PhoneTestHelp.Put(phone, "/iTunes_Control/Music/F00/B.mp3", "b");
            MediaRecovery recovery = new MediaRecovery(null);
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += p => progress.Add(p);
            // Road holds two tracks with different extensions, while Empty has none.
            PlaylistFromSqlite road = new PlaylistFromSqlite { Name = "Road" };
            road.TrackList.Add(new TrackFromSqlite { Title = "First", FilePath = "/iTunes_Control/Music/F00/A.m4a" });
            road.TrackList.Add(new TrackFromSqlite { Title = "Second", FilePath = "/iTunes_Control/Music/F00/B.mp3" });
            List<PlaylistFromSqlite> items = new List<PlaylistFromSqlite> { road, new PlaylistFromSqlite { Name = "Empty" } };

            Assert.True(recovery.StartRecoveryPlaylist(new iPhone(phone), items, RecoveryDataEnum.Playlist));

            // Each track goes into a subfolder named after its playlist and is named by its Title
            // with its own device extension, giving First.m4a and Second.mp3.
            Assert.Equal("a", File.ReadAllText(ExportFolder.TypeFolder(RecoveryDataEnum.Playlist, "Road", "First.m4a")));
            Assert.Equal("b", File.ReadAllText(ExportFolder.TypeFolder(RecoveryDataEnum.Playlist, "Road", "Second.mp3")));
            // A playlist without tracks creates no folder.
            Assert.False(Directory.Exists(ExportFolder.TypeFolder(RecoveryDataEnum.Playlist, "Empty")));
            // The total counts tracks, not playlists: 2, so progress reads 1 of 2 = 50.0 and then
            // 2 of 2 = 100.0.
            Assert.Equal((2, 2, 0), ((int)recovery.TotalCount, recovery.SuccessCount, recovery.FailureCount));
            Assert.Equal(new[] { 50.0, 100.0 }, progress);
        }

        [Fact]
        public void StartRecoveryiBookZipsAFolderBookAndCopiesAFileBook()
        {
            ExportScratch.NewExportFolder();
            string phone = TestBackup.NewFolder();
            // The epub exists on the phone as a folder of files, while the pdf is a single file.
            PhoneTestHelp.Put(phone, "/Books/1A2B.epub/mimetype", "application/epub+zip");
            PhoneTestHelp.Put(phone, "/Books/1A2B.epub/OPS/ch1.html", "<p>one</p>");
            PhoneTestHelp.Put(phone, "/Books/3C4D.pdf", "%PDF");
            MediaRecovery recovery = new MediaRecovery(null);
            List<BookDataModal> items = new List<BookDataModal>
            {
                new BookDataModal { BooksName = "AC/DC Live", BooksPath = "/Books/1A2B.epub" },
                new BookDataModal { BooksName = "File Book.pdf", BooksPath = "/Books/3C4D.pdf" },
                new BookDataModal { BooksName = "No Path" },
            };

            Assert.True(recovery.StartRecoveryiBook(new iPhone(phone), items, RecoveryDataEnum.iBook));

            // The folder book's zip is named by its corrected name, without the slash.
            using (ZipFile zip = new ZipFile(ExportFolder.TypeFolder(RecoveryDataEnum.iBook, "ACDC Live.epub")))
            {
                // The zip holds the book folder's files with paths relative to that folder; names
                // are sorted ordinally so the check does not depend on entry order.
                Assert.Equal(new[] { "OPS/ch1.html", "mimetype" }, zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
            }
            // A file book is copied as it is, under its BooksName.
            Assert.Equal("%PDF", File.ReadAllText(ExportFolder.TypeFolder(RecoveryDataEnum.iBook, "File Book.pdf")));
            // The book with no BooksPath is left out of the total, as with ringtones, so two of
            // two succeed.
            Assert.Equal((2, 2, 0), ((int)recovery.TotalCount, recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void StartRecoveryWithoutPhoneOrItemsReturnsFalse()
        {
            ExportScratch.NewExportFolder();
            MediaRecovery recovery = new MediaRecovery(null);
            iPhone phone = new iPhone(TestBackup.NewFolder());

            // A null phone makes each Start method return false even with a non-empty list.
            Assert.False(recovery.StartRecoveryRingtone(null, new List<RingtoneModel> { new RingtoneModel() }, RecoveryDataEnum.Ringtone));
            Assert.False(recovery.StartRecoveryMedia(null, new List<TrackFromSqlite> { new TrackFromSqlite() }, RecoveryDataEnum.Music));
            Assert.False(recovery.StartRecoveryPlaylist(null, new List<PlaylistFromSqlite> { new PlaylistFromSqlite() }, RecoveryDataEnum.Playlist));
            Assert.False(recovery.StartRecoveryiBook(null, new List<BookDataModal> { new BookDataModal() }, RecoveryDataEnum.iBook));
            // An empty item list also returns false, here with a real phone.
            Assert.False(recovery.StartRecoveryMedia(phone, new List<TrackFromSqlite>(), RecoveryDataEnum.Video));
        }
    }
}
