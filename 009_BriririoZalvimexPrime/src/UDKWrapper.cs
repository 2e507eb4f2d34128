/*
 * Declares the managed side of cabinet (CAB) interop. Enums mirror the native notification, error,
 * status and compression codes, and delegate types cover the callbacks that the native builder
 * (FCI) and extractor (FDI) invoke. Every callback delegate is marked Cdecl so its marshalled
 * function pointer matches the native calling convention, and two ordinary event-handler delegates
 * carry decrypt and file-placed notifications to managed subscribers.
 */
using System;
using System.Runtime.InteropServices;

namespace Briririo.Zalvimex.Prime
{
    /// <summary>
    /// UDK uses CAPS for Enums, but we need Pascal case
    /// mixture of CAPS and Pascal isn't good either.  So one off by one.
    /// 
    /// Private Enums here we do not use CAPS; we do this
    /// to keep the sync in between UDK and our Enums.
    /// </summary>
    #region CAB enums and events

    /// <summary>
    /// This represents our own DECRYPTTYPE
    /// </summary>
    public enum FdiDecryptType
    {
        /// <summary>
        /// The values are explicit, so each stage keeps its number even if members are reordered.
        /// </summary>
        NewCabinet = 0,
        NewFolder = 1,
        Decrypt = 2
    }

    /// <summary>
    /// Based on FDINOTIFICATIONTYPE from UDK
    /// </summary>
    public enum FdiNotificationType
    {
        CabinetInfo = 0,
        /// <summary>
        /// Members after CabinetInfo take consecutive values 1 to 5 in declaration order.
        /// FdiNotifyDelegate receives these as native integers, so inserting or reordering members
        /// would misread every later code.
        /// </summary>
        PartialFile,
        CopyFile,
        CloseFileInfo,
        NextCabinet,
        Enumerate
    } 

    /// <summary>
    /// Based on FDIERROR from UDK
    /// </summary>
    public enum FdiError
    {
        None = 0,
        /// <summary>
        /// CabinetNotFound is 1 and each later member adds one, up to UserAbort at 11. FciError
        /// below follows the same rule, from OpenSrc at 1 to MciFail at 8.
        /// </summary>
        CabinetNotFound,
        NotACabinet,
        UnknownCabinetVersion,
        CorruptCabinet,
        AllocFail,
        BadCompressionType,
        MdiFail,
        TargetFile,
        ReserveMismatch,
        WrongCabinet,
        UserAbort
    }

    /// <summary>
    /// Based on FCISTATUSTYPE from UDK
    /// </summary>
    public enum FciStatus
    {
        File = 0,
        Folder,
        Cabinet,
    }

    /// <summary>
    /// CAB Builder
    /// Based on FCIERR from UDK.
    /// </summary>
    public enum FciError
    {
        None = 0,
        OpenSrc,  
        ReadSrc,
        AllocFail,
        TempFile,
        BadCompressionType,
        CabFile,
        UserAbort,
        MciFail,            
    }

    /// <summary>
    /// Compression type and its parameters
    /// </summary>
    [Flags]
    public enum FciCompression
    {
        /// <summary>
        /// The low four bits hold the compression type, read with (value &amp; MaskType). Bad uses
        /// the same bits as MaskType, 0x000F.
        /// </summary>
        MaskType = 0x000F,
        None = 0x0000,
        MsZip = 0x0001,
        Quantum = 0x0002,
        Lzx = 0x0003,
        Bad = 0x000F,

        /// <summary>
        /// The LZX window is a field in bits 8 to 12, placed with a left shift by ShiftLzxWindow.
        /// For example, Lzx with window 21 is 0x0003 | (21 &lt;&lt; 8) = 0x1503, and the allowed
        /// range 0x0F00 to 0x1500 means 15 to 21.
        /// </summary>
        MaskLzxWindow = 0x1F00,
        LzxWindowLo = 0x0F00,
        LzxWindowHi = 0x1500,
        /// <summary>
        /// The Shift members are bit counts stored in the enum, not flags; use them with &lt;&lt;
        /// and &gt;&gt;, and never OR them into a value.
        /// </summary>
        ShiftLzxWindow = 8,

        MaskQuantumLevel = 0x00F0,
        QuantumLevelLo = 0x0010,
        QuantumLevelHi = 0x0070,
        ShiftQuantumLevel = 4,

        /// <summary>
        /// Quantum memory reuses bits 8 to 12, the same bits as the LZX window, with values 10 to
        /// 21 (0x0A00 to 0x1500). The type in the low bits decides which meaning applies. Quantum
        /// level above uses bits 4 to 7 with values 1 to 7.
        /// </summary>
        MaskQuantumMem = 0x1F00,
        QuantumMemLo = 0x0A00,
        QuantumMemHi = 0x1500,
        ShiftQuantumMem = 8,

        MaskReserved = 0xE000,
    }

    public delegate void DecryptEventHandler(object sender, FdiDecryptEventArgs e);

    public delegate void FilePlacedEventHandler(object sender, FilePlacedEventArgs e);

    #endregion

    #region FCI delegates

    /// <summary>
    /// A delegate instance handed to native code must stay referenced in managed code for as long
    /// as native code may call it; otherwise the garbage collector can reclaim it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FciFileCloseDelegate(IntPtr hf, ref int err, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FciFileDeleteDelegate(string fileName, ref int err, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr FciFileOpenDelegate(string fileName, int oflag, int pmode, ref int err, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FciFilePlacedDelegate(
        [In, Out, MarshalAs(UnmanagedType.LPStruct)] FciCurrentCab ccab,
        string fileName, int cbFile, bool fContinuation, IntPtr userData);

    /// <summary>
    /// SizeParamIndex = 2 points at cb, so the marshaler sizes buffer from it: with cb = 4096 it is
    /// a 4096-byte array, and [In, Out] copies the handler's writes back to native memory.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FciFileReadDelegate(IntPtr hf,
        [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 2)] byte[] buffer,
        int cb, ref int err, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FciFileSeekDelegate(IntPtr hf, int dist, int seektype, ref int err, IntPtr userData);

    /// <summary>
    /// Only [In] here: the handler reads the bytes to write, and nothing is copied back.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FciFileWriteDelegate(IntPtr hf,
        [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 2)] byte[] buffer,
        int cb, ref int err, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate bool FciGetNextCabinetDelegate(
        [In, Out, MarshalAs(UnmanagedType.LPStruct)] FciCurrentCab ccab,
        int cbPrevCab, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr FciGetOpenInfoDelegate(string fileName, ref short rDate, ref short rTime, ref short attribs, ref int err, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate bool FciGetTempFileDelegate(IntPtr tempName, int cbTempName, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr FciMemAllocDelegate(int cb);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FciMemFreeDelegate(IntPtr memory);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FciStatusDelegate(FciStatus typeStatus, int cb1, int cb2, IntPtr userData);

    #endregion

    #region FDI delegates

    /// <summary>
    /// Unlike the FCI callbacks, no FDI callback takes a ref err or userData parameter.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FdiDecryptDelegate(ref FdiDecrypt fdid);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FdiFileCloseDelegate(IntPtr hf);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr FdiFileOpenDelegate(string fileName, int oflag, int pmode);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FdiFileReadDelegate(IntPtr hf,
        [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 2)] byte[] buffer,
        int cb);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FdiFileSeekDelegate(IntPtr hf, int dist, int seektype);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FdiFileWriteDelegate(IntPtr hf,
        [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 2)] byte[] buffer,
        int cb);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr FdiMemAllocDelegate(int numBytes);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FdiMemFreeDelegate(IntPtr mem);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FdiNotifyDelegate(FdiNotificationType fdint, FdiNotification fdin);

    #endregion
}
