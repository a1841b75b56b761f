/*
 * Checks DeviceZipClass, which zips a folder on the phone into a local file and unpacks a zip into
 * a phone folder. Each test stands in a temp folder for the phone's file system through iPhone,
 * and PhoneTestHelp.Put places files under device paths there. The events are checked by their
 * calls: one start per file packed or unpacked, and progress calls whose byte counts add up to the
 * packed data.
 */
using DeviceConnector;
using ICSharpCode.SharpZipLib.Zip;
using RecoveryBLL.Utility;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class DeviceZipTests
    {
        [Fact]
        public void CompressDeviceFolderFilesZipsTheFolderFilesUnderRelativeNames()
        {
            string phone = TestBackup.NewFolder();
            PhoneTestHelp.Put(phone, "/Books/A1.epub/mimetype", "application/epub+zip");
            PhoneTestHelp.Put(phone, "/Books/A1.epub/OPS/ch1.html", "<p>one</p>");
            // An empty file, which the zip leaves out.
            PhoneTestHelp.Put(phone, "/Books/A1.epub/empty.txt", "");
            DeviceZipClass zipClass = new DeviceZipClass(new iPhone(phone));
            List<string> started = new List<string>();
            long bytes = 0;
            int endMarks = 0;
            zipClass.CompressFileEvent += name => started.Add(name);
            // A call with 0 copied bytes is counted as the end mark of one file.
            zipClass.FileProcessValueEvent += (length, copied) => { bytes += copied; if (copied == 0) endMarks++; };
            string zipPath = Path.Combine(TestBackup.NewFolder(), "book.zip");
            // An earlier, longer file at the zip's path is replaced, not overwritten in part.
            File.WriteAllBytes(zipPath, new byte[100000]);

            zipClass.CompressDeviceFolderFiles("/Books/A1.epub", zipPath);

            using (ZipFile zip = new ZipFile(zipPath))
            {
                Dictionary<string, string> entries = zip.Cast<ZipEntry>().ToDictionary(e => e.Name, e => new StreamReader(zip.GetInputStream(e)).ReadToEnd());
                // Entry names are relative to the zipped folder, so the /Books/A1.epub prefix is
                // gone.
                Assert.Equal(new[] { "OPS/ch1.html", "mimetype" }, entries.Keys.OrderBy(k => k, StringComparer.Ordinal));
                Assert.Equal("<p>one</p>", entries["OPS/ch1.html"]);
                Assert.Equal("application/epub+zip", entries["mimetype"]);
            }
            // Empty files are left out; each file ends with a 0-byte progress call.
            Assert.Equal(2, started.Count);
            Assert.Equal(2, endMarks);
            // 20 bytes of mimetype text plus 10 of the chapter give 30, and the empty file adds
            // nothing.
            Assert.Equal("application/epub+zip".Length + "<p>one</p>".Length, bytes);
        }

        [Fact]
        public void CompressDeviceFolderFilesWritesNothingWithoutPhoneOrFiles()
        {
            string phone = TestBackup.NewFolder();
            Directory.CreateDirectory(Path.Combine(phone, "Books", "Empty.epub"));
            string zipPath = Path.Combine(TestBackup.NewFolder(), "book.zip");

            // No phone, a folder with no files and a missing folder each leave no zip behind.
            new DeviceZipClass(null).CompressDeviceFolderFiles("/Books/Empty.epub", zipPath);
            new DeviceZipClass(new iPhone(phone)).CompressDeviceFolderFiles("/Books/Empty.epub", zipPath);
            new DeviceZipClass(new iPhone(phone)).CompressDeviceFolderFiles("/Books/NotThere.epub", zipPath);

            Assert.False(File.Exists(zipPath));
        }

        [Fact]
        public void DecompressFileToDeviceWritesEntriesIntoThePhoneFolderAndSkipsDotDot()
        {
            string phone = TestBackup.NewFolder();
            string zipPath = Path.Combine(TestBackup.NewFolder(), "in.zip");
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipPath)))
            {
                // The ../evil.txt entry would land outside /Restore/Out, one folder up.
                foreach ((string name, string text) in new[] { ("a.txt", "alpha"), ("d/e/b.txt", "beta"), ("../evil.txt", "evil") })
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
                    zip.Write(data, 0, data.Length);
                }
            }
            DeviceZipClass zipClass = new DeviceZipClass(new iPhone(phone));
            List<string> started = new List<string>();
            zipClass.DecompressFileEvent += name => started.Add(name);

            zipClass.DecompressFileToDevice("/Restore/Out", zipPath);

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(phone, "Restore", "Out", "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(phone, "Restore", "Out", "d", "e", "b.txt")));
            Assert.False(File.Exists(Path.Combine(phone, "Restore", "evil.txt")));
            // Only the two safe entries were written anywhere in the phone folder.
            Assert.Equal(2, Directory.GetFiles(phone, "*", SearchOption.AllDirectories).Length);
            // The started names are the device paths exactly as passed to the event, with a double
            // slash for an entry at the zip's root.
            Assert.Equal(new[] { "/Restore/Out//a.txt", "/Restore/Out/d/e/b.txt" }, started);
            // A missing zip file ends in an ArgumentException rather than an empty unpack.
            Assert.Throws<ArgumentException>(() => zipClass.DecompressFileToDevice("/Restore/Out", zipPath + ".missing"));
        }
    }
}
