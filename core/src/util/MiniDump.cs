/*
 * Writes a minidump of the current process to a file through dbghelp's MiniDumpWriteDump.
 * writeDump creates or overwrites the file, gets the current process handle and id, and fills a
 * DumpInfo with the given thread id and the current exception pointers. It passes the DumpInfo by
 * reference, and the Type flags select what the dump contains. The result is the native call's
 * return value, or false if anything throws.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace core.util
{
    public class MiniDump
    {
        /// <summary>
        /// Sequential layout with 4-byte packing makes the struct match the native
        /// exception-information layout that the native function reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        struct DumpInfo
        {
            public UInt32 ThreadId;
            public IntPtr ExceptionPointers;
            /// <summary>
            /// Marshalled as a 4-byte Win32 BOOL, not a one-byte value.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool ClientPointers;
        }

        /// <summary>
        /// Bit flags meant to be combined with bitwise OR, then cast to UInt32 for the native call.
        /// </summary>
        public enum Type
        {
            Normal = 0x00000000,

            /// <summary>Includes globals</summary>
            WithDataSegs = 0x00000001,

            WithFullMemory = 0x00000002,
            WithHandleData = 0x00000004,
            FilterMemory = 0x00000008,
            ScanMemory = 0x00000010,
            WithUnloadedModules = 0x00000020,
            WithIndirectlyReferencedMemory = 0x00000040,
            FilterModulePaths = 0x00000080,
            WithProcessThreadData = 0x00000100,
            WithPrivateReadWriteMemory = 0x00000200,
            WithoutOptionalData = 0x00000400,
            WithFullMemoryInfo = 0x00000800,
            WithThreadInfo = 0x00001000,
            WithCodeSegs = 0x00002000,
            WithoutAuxiliaryState = 0x00004000,
            WithFullAuxiliaryState = 0x00008000,
            WithPrivateWriteCopyMemory = 0x00010000,
            IgnoreInaccessibleMemory = 0x00020000,
            ValidTypeFlags = 0x0003ffff,
        };

        /// <summary>
        /// SetLastError lets a caller read the Win32 error with Marshal.GetLastWin32Error after a
        /// false return.
        /// </summary>
        [DllImport("dbghelp.dll", EntryPoint = "MiniDumpWriteDump", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool MiniDumpWriteDump(IntPtr proc, UInt32 processId, IntPtr file, UInt32 dumpType, ref DumpInfo excepParam, IntPtr userStreamParam, IntPtr callbackParam);

        public static bool writeDump(string fileName, UInt32 threadID, Type dumpTyp = (Type)0x1826)
        {
            DumpInfo dump = new DumpInfo();
            bool ret = false;
            try
            {
                using (var file = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    using (var proc = Process.GetCurrentProcess())
                    {
                        dump.ThreadId = threadID;
                        // Returns the pointers for the exception being handled on this thread, or
                        // zero when called outside a handler.
                        dump.ExceptionPointers = Marshal.GetExceptionPointers();
                        // False means the exception pointers refer to memory in this process.
                        dump.ClientPointers = false;

                        // The raw file handle stays valid only while the enclosing using block
                        // keeps the FileStream open.
                        ret = MiniDumpWriteDump(proc.Handle, (UInt32)proc.Id, file.SafeFileHandle.DangerousGetHandle(), (UInt32)dumpTyp, ref dump, IntPtr.Zero, IntPtr.Zero);
                    }
                }
            }
            catch { ret = false; }
            // False covers both a failed native call and an exception, such as an I/O error
            // creating the file, without telling them apart.
            return ret;
        }
    }
}
