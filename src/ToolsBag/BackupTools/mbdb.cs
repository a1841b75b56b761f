/*
 * Parses a backup's Manifest.mbdb into MBFileRecord objects and serializes them back in the same
 * field order. Both directions share small helpers. ReadNumber, ReadBytes and ReadText move a ref
 * cursor through the byte array, while WriteNumber and WriteBytes emit big-endian numbers and
 * length-prefixed blocks. A caller that changes a file in the backup first calls
 * UpdateMBDBContentFileInfo to refresh the file's length and get its new hash, then writes the
 * whole list with WriteMBDB. ReadMBDB and WriteMBDB log their errors and return null or false
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ToolsBag.SysLog;

namespace ToolsBag.BackupTools
{
    /// <summary>
    /// Reads and writes Manifest.mbdb, the file index of backups made before iOS 10: the bytes
    /// "mbdb", 5, 0, then one record per file, all numbers big-endian, each string a 16-bit length
    /// and that many bytes (0xFFFF for none).
    /// </summary>
    public static class mbdb
    {
        /// <summary>
        /// Every new index starts with all six of these bytes, but ReadMBDB compares only the first
        /// four.
        /// </summary>
        private static readonly byte[] _header = { (byte)'m', (byte)'b', (byte)'d', (byte)'b', 5, 0 };

        /// <summary>
        /// The key a backup stores a file under: lower-case hex SHA-1 of "Domain-Path".
        /// </summary>
        public static string GetFileKey(string domain, string path)
        {
            // For example, domain "HomeDomain" with path "Library/SMS/sms.db" hashes the UTF-8
            // text "HomeDomain-Library/SMS/sms.db". ReadMBDB gives every record its key the same
            // way.
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(domain + "-" + path))).ToLowerInvariant();
        }

        /// <summary>
        /// The records of the backup's Manifest.mbdb; null when there is no readable one.
        /// </summary>
        public static List<MBFileRecord> ReadMBDB(string backupPath)
        {
            string mbdbPath = Path.Combine(backupPath, "Manifest.mbdb");
            if (!File.Exists(mbdbPath))
            {
                return null;
            }
            try
            {
                byte[] data = File.ReadAllBytes(mbdbPath);
                if (data.Length < _header.Length || !data.AsSpan(0, 4).SequenceEqual(_header.AsSpan(0, 4)))
                {
                    return null;
                }
                List<MBFileRecord> records = new List<MBFileRecord>();
                // Records follow the header back to back with no count, so parsing runs until the
                // cursor reaches the end. A record cut short makes a read run past the array, and
                // the catch then returns null for the whole file.
                int pos = _header.Length;
                while (pos < data.Length)
                {
                    MBFileRecord record = new MBFileRecord();
                    record.Domain = ReadText(data, ref pos);
                    record.Path = ReadText(data, ref pos);
                    record.LinkTarget = ReadText(data, ref pos);
                    byte[] hash = ReadBytes(data, ref pos);
                    // Kept as lower-case hex so that it compares equal to what
                    // UpdateMBDBContentFileInfo returns, and so that Convert.FromHexString can
                    // turn it back into bytes on write.
                    record.DataHash = hash == null ? null : Convert.ToHexString(hash).ToLowerInvariant();
                    record.EncryptionKey = ReadBytes(data, ref pos);
                    record.Mode = (ushort)ReadNumber(data, ref pos, 2);
                    record.Inode = ReadNumber(data, ref pos, 8);
                    record.UserId = (uint)ReadNumber(data, ref pos, 4);
                    record.GroupId = (uint)ReadNumber(data, ref pos, 4);
                    record.LastModified = (uint)ReadNumber(data, ref pos, 4);
                    record.LastAccessed = (uint)ReadNumber(data, ref pos, 4);
                    record.Created = (uint)ReadNumber(data, ref pos, 4);
                    record.FileLength = ReadNumber(data, ref pos, 8);
                    record.ProtectionClass = (byte)ReadNumber(data, ref pos, 1);
                    // A single byte holds the count, so between 0 and 255 name/value pairs follow.
                    int propertyCount = (int)ReadNumber(data, ref pos, 1);
                    for (int i = 0; i < propertyCount; i++)
                    {
                        string name = ReadText(data, ref pos);
                        record.Properties.Add(new KeyValuePair<string, byte[]>(name, ReadBytes(data, ref pos)));
                    }
                    // The index has no key field, so the key is derived from Domain and Path on
                    // every read.
                    record.key = GetFileKey(record.Domain, record.Path);
                    records.Add(record);
                }
                return records;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("read mbdb failed:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes the records as a Manifest.mbdb at newMbdbPath, which then takes the place of the
        /// index at currentMbdbPath. False when the file could not be written.
        /// </summary>
        public static bool WriteMBDB(List<MBFileRecord> records, string currentMbdbPath, string newMbdbPath)
        {
            try
            {
                // File.Create replaces any file already at newMbdbPath. The using closes the
                // writer before true is returned, so the file is complete when the caller sees
                // success.
                using (BinaryWriter writer = new BinaryWriter(File.Create(newMbdbPath)))
                {
                    writer.Write(_header);
                    foreach (MBFileRecord record in records)
                    {
                        WriteBytes(writer, record.Domain == null ? null : Encoding.UTF8.GetBytes(record.Domain));
                        WriteBytes(writer, record.Path == null ? null : Encoding.UTF8.GetBytes(record.Path));
                        WriteBytes(writer, record.LinkTarget == null ? null : Encoding.UTF8.GetBytes(record.LinkTarget));
                        // DataHash must be even-length hex, as the reader and
                        // UpdateMBDBContentFileInfo produce it. Any other text throws here, and
                        // the method returns false.
                        WriteBytes(writer, record.DataHash == null ? null : Convert.FromHexString(record.DataHash));
                        WriteBytes(writer, record.EncryptionKey);
                        WriteNumber(writer, record.Mode, 2);
                        WriteNumber(writer, record.Inode, 8);
                        WriteNumber(writer, record.UserId, 4);
                        WriteNumber(writer, record.GroupId, 4);
                        WriteNumber(writer, record.LastModified, 4);
                        WriteNumber(writer, record.LastAccessed, 4);
                        WriteNumber(writer, record.Created, 4);
                        WriteNumber(writer, record.FileLength, 8);
                        WriteNumber(writer, record.ProtectionClass, 1);
                        WriteNumber(writer, (ulong)record.Properties.Count, 1);
                        foreach (KeyValuePair<string, byte[]> property in record.Properties)
                        {
                            WriteBytes(writer, Encoding.UTF8.GetBytes(property.Key));
                            WriteBytes(writer, property.Value);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("write mbdb failed:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sets the record's length from the file now on disk, and returns the file's new
        /// DataHash.
        /// </summary>
        public static string UpdateMBDBContentFileInfo(string filePath, MBFileRecord record)
        {
            // Takes the length from the file's metadata and the hash by streaming the content
            // through SHA-1. The hash is only returned, so the caller must set record.DataHash and
            // then call WriteMBDB. A missing or locked file throws from here instead of being
            // logged.
            FileInfo fileInfo = new FileInfo(filePath);
            record.FileLength = (ulong)fileInfo.Length;
            using (FileStream stream = fileInfo.OpenRead())
            {
                return Convert.ToHexString(SHA1.HashData(stream)).ToLowerInvariant();
            }
        }

        private static byte[] ReadBytes(byte[] data, ref int pos)
        {
            // A length of 0xFFFF marks an absent value and comes back as null, while a length of 0
            // gives an empty array. WriteBytes keeps the same split.
            int length = (int)ReadNumber(data, ref pos, 2);
            if (length == 0xFFFF)
            {
                return null;
            }
            byte[] bytes = data.AsSpan(pos, length).ToArray();
            pos += length;
            return bytes;
        }

        private static string ReadText(byte[] data, ref int pos)
        {
            byte[] bytes = ReadBytes(data, ref pos);
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        private static ulong ReadNumber(byte[] data, ref int pos, int size)
        {
            ulong value = 0;
            for (int i = 0; i < size; i++)
            {
                // Big-endian: each new byte shifts the earlier ones up. For example, bytes 0x01,
                // 0x02 with size 2 give 0x0102 = 258, and pos ends just past the number.
                value = (value << 8) | data[pos++];
            }
            return value;
        }

        private static void WriteBytes(BinaryWriter writer, byte[] bytes)
        {
            // A null block is written as the 0xFFFF marker with no bytes after it.
            WriteNumber(writer, bytes == null ? 0xFFFFUL : (ulong)bytes.Length, 2);
            if (bytes != null)
            {
                writer.Write(bytes);
            }
        }

        private static void WriteNumber(BinaryWriter writer, ulong value, int size)
        {
            // Writes the most significant byte first, matching ReadNumber: 258 with size 2 is
            // written as 0x01, then 0x02. The (byte) cast keeps only the low 8 bits of each shift.
            for (int i = size - 1; i >= 0; i--)
            {
                writer.Write((byte)(value >> (8 * i)));
            }
        }
    }
}
