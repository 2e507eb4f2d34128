/*
 * Structs for native interop. Sequential layout keeps declaration order, so TAFSServiceStart holds
 * the caller signature followed by two uint fields.
 */
using System.Runtime.InteropServices;

namespace IxdaDor.Models
{
    [StructLayout(LayoutKind.Sequential)]
    public struct FASTFsdServiceIdentifyCaller
    {
        public uint CallerSignature;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TAFSServiceStart
    {
        public FASTFsdServiceIdentifyCaller CallerSignature;
        public uint ProcessType;
        public uint ReturnCode;
    }
}
