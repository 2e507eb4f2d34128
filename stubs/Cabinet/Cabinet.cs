// Stand-in for the managed wrapper of Windows' cabinet.dll (FCI/FDI), which cannot be had here.
// Only the members 009's PrimeCabinet and the delegates of UDKWrapper.cs name. It writes and reads
// real single-cabinet .cab files itself and reads them back: one folder, stored (None) or MSZIP blocks, each
// MSZIP block deflated on its own, no checksums, no reserve fields, no spanning over several cabinets.
// The enum FciCompression and the delegate NotifyEventHandler live in 009 (which references this
// project), so AddFile takes the compression as an Enum and the Notify events accept any handler
// through NotifyEvent.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Briririo.Zalvimex.Prime
{
    /// <summary>Cabinet settings, as CCAB.</summary>
    public class FciCurrentCab
    {
        /// <summary>
        /// This stub reads only CabPath, CabName, SetId and CabinetNumber; FCI itself also honours
        /// MaxCabinetSize and MaxFolderSize, starting a new cabinet or folder when either is
        /// reached.
        /// </summary>
        public int MaxCabinetSize;
        public int MaxFolderSize;
        public int HeaderReserve;
        public int FolderReserve;
        public int DataReserve;
        public int CabinetNumber;
        public int DiskNumber;
        public int SetId;
        public string DiskName = string.Empty;
        public string CabPath = string.Empty;
        public string CabName = string.Empty;
    }

    /// <summary>What the decompressor tells about a file, as FDINOTIFICATION.</summary>
    public class FdiNotification
    {
        public string str1;
        public int FileSize;
        public IntPtr FileHandle;
        public short FileDate;
        public short FileTime;
        public short FileAttributes;
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(FdiNotification args)
        {
            this.args = args;
        }

        public FdiNotification args;

        public int Result;
    }

    /// <summary>Holds the handlers of one Notify event; += and -= add and remove them.</summary>
    public sealed class NotifyEvent
    {
        private readonly List<Delegate> handlers = new List<Delegate>();

        public static NotifyEvent operator +(NotifyEvent e, Delegate handler)
        {
            e.handlers.Add(handler);
            return e;
        }

        public static NotifyEvent operator -(NotifyEvent e, Delegate handler)
        {
            e.handlers.Remove(handler);
            return e;
        }

        internal int Raise(object sender, NotifyEventArgs args)
        {
            foreach (Delegate handler in handlers)
            {
                handler.DynamicInvoke(sender, args);
            }
            return args.Result;
        }
    }

    public class FdiCabinetInfo { }

    public class NextCabinetEventArgs : EventArgs { }

    public class ProgressEventArgs : EventArgs { }

    public class FdiDecryptEventArgs : EventArgs { }

    public class FilePlacedEventArgs : EventArgs { }

    public struct FdiNewCabinetArgs { }

    public struct FdiDecryptArgs { }

    /// <summary>File handles handed to the notify handlers, as the FDI callbacks use them.</summary>
    public static class CabIO
    {
        private static readonly Dictionary<int, FileStream> files = new Dictionary<int, FileStream>();
        private static int lastHandle;

        public static IntPtr FileOpen(string fileName, FileAccess access, FileShare share, FileMode mode, ref int err)
        {
            try
            {
                FileStream stream = new FileStream(fileName, mode, access, share);
                lock (files)
                {
                    files.Add(++lastHandle, stream);
                    return new IntPtr(lastHandle);
                }
            }
            catch (IOException e)
            {
                err = e.HResult;
                return new IntPtr(-1);
            }
            catch (UnauthorizedAccessException e)
            {
                err = e.HResult;
                return new IntPtr(-1);
            }
        }

        public static int FileClose(IntPtr hf, ref int err, object userData)
        {
            FileStream stream = Take(hf, true);
            if (stream == null)
            {
                err = 6; // ERROR_INVALID_HANDLE
                return -1;
            }
            stream.Close();
            return 0;
        }

        internal static void FileWrite(IntPtr hf, byte[] buffer, int offset, int count)
        {
            FileStream stream = Take(hf, false);
            if (stream == null)
            {
                throw new IOException("Invalid cabinet file handle.");
            }
            stream.Write(buffer, offset, count);
        }

        private static FileStream Take(IntPtr hf, bool remove)
        {
            lock (files)
            {
                FileStream stream;
                if (!files.TryGetValue(hf.ToInt32(), out stream))
                    return null;
                if (remove)
                    files.Remove(hf.ToInt32());
                return stream;
            }
        }
    }

    /// <summary>MS-DOS dates, times and attributes as cabinets store them.</summary>
    public static class FileControl
    {
        private const int A_RDONLY = 0x01, A_HIDDEN = 0x02, A_SYSTEM = 0x04, A_ARCH = 0x20;

        public static DateTime DateTimeFromDosDateTime(short date, short time)
        {
            int d = (ushort)date, t = (ushort)time;
            try
            {
                return new DateTime((d >> 9) + 1980, (d >> 5) & 0x0F, d & 0x1F, t >> 11, (t >> 5) & 0x3F, (t & 0x1F) * 2);
            }
            catch (ArgumentOutOfRangeException)
            {
                return new DateTime(1980, 1, 1);
            }
        }

        public static FileAttributes FileAttributesFromFAttrs(short attrs)
        {
            FileAttributes result = 0;
            if ((attrs & A_RDONLY) != 0) result |= FileAttributes.ReadOnly;
            if ((attrs & A_HIDDEN) != 0) result |= FileAttributes.Hidden;
            if ((attrs & A_SYSTEM) != 0) result |= FileAttributes.System;
            if ((attrs & A_ARCH) != 0) result |= FileAttributes.Archive;
            return result == 0 ? FileAttributes.Normal : result;
        }

        internal static void DosDateTimeFromDateTime(DateTime value, out short date, out short time)
        {
            date = (short)(((value.Year - 1980) << 9) | (value.Month << 5) | value.Day);
            time = (short)((value.Hour << 11) | (value.Minute << 5) | (value.Second / 2));
        }

        internal static short FAttrsFromFileAttributes(FileAttributes attributes)
        {
            int result = 0;
            if ((attributes & FileAttributes.ReadOnly) != 0) result |= A_RDONLY;
            if ((attributes & FileAttributes.Hidden) != 0) result |= A_HIDDEN;
            if ((attributes & FileAttributes.System) != 0) result |= A_SYSTEM;
            if ((attributes & FileAttributes.Archive) != 0) result |= A_ARCH;
            return (short)result;
        }
    }

    internal static class CabFormat
    {
        internal const int BlockSize = 0x8000;
        internal const int TypeNone = 0, TypeMsZip = 1;
        internal static readonly byte[] Signature = Encoding.ASCII.GetBytes("MSCF");
    }

    /// <summary>Builds one cabinet, CabInfo.CabPath + CabInfo.CabName, from the files added.</summary>
    public class CabCompressor : IDisposable
    {
        private class Entry
        {
            public string Name;
            public byte[] Data;
            public short Date, Time, Attribs;
        }

        private readonly List<Entry> entries = new List<Entry>();
        private int compressionType = -1;

        public FciCurrentCab CabInfo { get; } = new FciCurrentCab();

        /// <summary>
        /// Reads the file now, so it may be deleted right after. compression is 009's FciCompression:
        /// None (0) and MsZip (1) are supported, and the first file's type is used for the cabinet.
        /// </summary>
        public void AddFile(string fileName, string nameInCab, bool execute, Enum compression)
        {
            int type = Convert.ToInt32(compression) & 0x000F;
            if (type != CabFormat.TypeNone && type != CabFormat.TypeMsZip)
                throw new NotSupportedException("Only None and MsZip compression are supported.");
            if (compressionType < 0)
                compressionType = type;

            Entry entry = new Entry { Name = nameInCab, Data = File.ReadAllBytes(fileName) };
            FileControl.DosDateTimeFromDateTime(File.GetLastWriteTime(fileName), out entry.Date, out entry.Time);
            entry.Attribs = FileControl.FAttrsFromFileAttributes(File.GetAttributes(fileName));
            if (execute) entry.Attribs |= 0x40;
            entries.Add(entry);
        }

        public void FlushCabinet()
        {
            MemoryStream folderData = new MemoryStream();
            foreach (Entry entry in entries)
                folderData.Write(entry.Data, 0, entry.Data.Length);
            byte[] all = folderData.ToArray();

            List<byte[]> blocks = new List<byte[]>();
            List<int> uncompSizes = new List<int>();
            for (int offset = 0; offset < all.Length; offset += CabFormat.BlockSize)
            {
                int count = Math.Min(CabFormat.BlockSize, all.Length - offset);
                blocks.Add(compressionType == CabFormat.TypeMsZip ? MsZipBlock(all, offset, count) : Slice(all, offset, count));
                uncompSizes.Add(count);
            }

            MemoryStream fileTable = new MemoryStream();
            BinaryWriter ft = new BinaryWriter(fileTable);
            int uoff = 0;
            foreach (Entry entry in entries)
            {
                bool utf = false;
                foreach (char c in entry.Name) utf |= c > 127;
                ft.Write(entry.Data.Length);
                ft.Write(uoff);
                ft.Write((ushort)0);
                ft.Write(entry.Date);
                ft.Write(entry.Time);
                ft.Write((short)(entry.Attribs | (utf ? 0x80 : 0)));
                ft.Write(Encoding.UTF8.GetBytes(entry.Name));
                ft.Write((byte)0);
                uoff += entry.Data.Length;
            }

            const int headerSize = 36, folderSize = 8;
            int dataStart = headerSize + folderSize + (int)fileTable.Length;
            int total = dataStart;
            foreach (byte[] block in blocks) total += 8 + block.Length;

            using (BinaryWriter w = new BinaryWriter(File.Create(CabInfo.CabPath + CabInfo.CabName)))
            {
                w.Write(CabFormat.Signature);
                w.Write(0);
                w.Write(total);
                w.Write(0);
                w.Write(headerSize + folderSize);
                w.Write(0);
                w.Write((byte)3);
                w.Write((byte)1);
                w.Write((ushort)1);
                w.Write((ushort)entries.Count);
                w.Write((ushort)0);
                w.Write((ushort)CabInfo.SetId);
                w.Write((ushort)Math.Max(0, CabInfo.CabinetNumber - 1));
                w.Write(dataStart);
                w.Write((ushort)blocks.Count);
                w.Write((ushort)Math.Max(compressionType, 0));
                w.Write(fileTable.ToArray());
                for (int i = 0; i < blocks.Count; i++)
                {
                    w.Write(0);
                    w.Write((ushort)blocks[i].Length);
                    w.Write((ushort)uncompSizes[i]);
                    w.Write(blocks[i]);
                }
            }
            entries.Clear();
        }

        private static byte[] Slice(byte[] data, int offset, int count)
        {
            byte[] result = new byte[count];
            Buffer.BlockCopy(data, offset, result, 0, count);
            return result;
        }

        private static byte[] MsZipBlock(byte[] data, int offset, int count)
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte((byte)'C');
            ms.WriteByte((byte)'K');
            using (DeflateStream deflate = new DeflateStream(ms, CompressionMode.Compress, true))
                deflate.Write(data, offset, count);
            return ms.ToArray();
        }

        public void Dispose()
        {
            entries.Clear();
        }
    }

    /// <summary>
    /// Reads a cabinet and hands each file to NotifyCopyFile (Result: a CabIO handle to write to,
    /// 0 to skip, -1 to abort) and then to NotifyCloseFile.
    /// </summary>
    public class CabDecompressor
    {
        public NotifyEvent NotifyCopyFile { get; set; } = new NotifyEvent();

        public NotifyEvent NotifyCloseFile { get; set; } = new NotifyEvent();

        /// <summary>
        /// This stub only compares the first four bytes with "MSCF" and leaves info untouched,
        /// whereas FDIIsCabinet reads the header and fills in the cabinet's size, folder and file
        /// counts, set id and cabinet number.
        /// </summary>
        public bool IsCabinetFile(Stream stream, FdiCabinetInfo info)
        {
            if (stream.CanSeek)
                stream.Seek(0, SeekOrigin.Begin);
            return Encoding.ASCII.GetString(new BinaryReader(stream).ReadBytes(4)) == "MSCF";
        }

        public bool ExtractFiles(string cabinetFile)
        {
            using (BinaryReader r = new BinaryReader(new FileStream(cabinetFile, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "MSCF")
                    return false;
                r.ReadBytes(24);
                int cFiles = r.ReadUInt16();
                r.ReadBytes(6);
                // One folder and no reserve fields, as CabCompressor writes them.
                int dataStart = r.ReadInt32();
                int dataCount = r.ReadUInt16();
                int compression = r.ReadUInt16() & 0x000F;

                List<FdiNotification> files = new List<FdiNotification>();
                List<int> fileOffset = new List<int>();
                for (int i = 0; i < cFiles; i++)
                {
                    FdiNotification file = new FdiNotification();
                    file.FileSize = r.ReadInt32();
                    fileOffset.Add(r.ReadInt32());
                    r.ReadUInt16();
                    file.FileDate = r.ReadInt16();
                    file.FileTime = r.ReadInt16();
                    file.FileAttributes = r.ReadInt16();
                    List<byte> name = new List<byte>();
                    for (byte b = r.ReadByte(); b != 0; b = r.ReadByte()) name.Add(b);
                    file.str1 = Encoding.UTF8.GetString(name.ToArray());
                    files.Add(file);
                }

                byte[] folderData = ReadFolder(r, dataStart, dataCount, compression);

                for (int i = 0; i < files.Count; i++)
                {
                    NotifyEventArgs args = new NotifyEventArgs(files[i]);
                    // Only copy and close notifications are raised here; FDI itself also sends
                    // cabinet-info, partial-file, next-cabinet and enumerate notifications.
                    int handle = NotifyCopyFile.Raise(this, args);
                    if (handle == -1)
                        return false;
                    if (handle == 0)
                        continue;
                    // The whole folder has already been expanded in memory and each file goes to
                    // its handle in one write, whereas FDI expands block by block and passes the
                    // data to the write callback in pieces.
                    CabIO.FileWrite(new IntPtr(handle), folderData, fileOffset[i], files[i].FileSize);
                    files[i].FileHandle = new IntPtr(handle);
                    args.Result = 0;
                    if (NotifyCloseFile.Raise(this, args) != 1)
                        return false;
                }
            }
            return true;
        }

        private static byte[] ReadFolder(BinaryReader r, int start, int count, int compression)
        {
            // FDI also expands Quantum and LZX folders; this stub throws NotSupportedException for
            // them.
            if (compression != CabFormat.TypeNone && compression != CabFormat.TypeMsZip)
                throw new NotSupportedException("Only None and MsZip compression are supported.");
            MemoryStream output = new MemoryStream();
            r.BaseStream.Seek(start, SeekOrigin.Begin);
            for (int i = 0; i < count; i++)
            {
                r.ReadInt32();
                int cbData = r.ReadUInt16();
                int cbUncomp = r.ReadUInt16();
                byte[] data = r.ReadBytes(cbData);
                if (compression == CabFormat.TypeNone)
                {
                    output.Write(data, 0, data.Length);
                    continue;
                }
                byte[] block = new byte[cbUncomp];
                using (DeflateStream inflate = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
                {
                    int read = 0;
                    for (int n; read < cbUncomp && (n = inflate.Read(block, read, cbUncomp - read)) > 0; read += n) { }
                }
                output.Write(block, 0, cbUncomp);
            }
            return output.ToArray();
        }
    }
}
