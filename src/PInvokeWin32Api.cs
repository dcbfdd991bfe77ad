using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ZenlaTor
{
    public static class PInvokeWin32Api
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint OPEN_EXISTING = 3;
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateFileW(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToRead, out uint lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// The text of the NTFS alternate stream "path:stream", or string.Empty when it is missing.
        /// </summary>
        public static string ReadAlternateStream(string path, string stream)
        {
            IntPtr handle = CreateFileW(path + ":" + stream, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            if (handle == INVALID_HANDLE_VALUE)
            {
                return string.Empty;
            }
            try
            {
                using (MemoryStream content = new MemoryStream())
                {
                    byte[] buffer = new byte[4096];
                    uint bytesRead;
                    while (ReadFile(handle, buffer, (uint)buffer.Length, out bytesRead, IntPtr.Zero) && bytesRead > 0)
                    {
                        content.Write(buffer, 0, (int)bytesRead);
                    }
                    return Encoding.UTF8.GetString(content.ToArray());
                }
            }
            finally
            {
                CloseHandle(handle);
            }
        }
    }
}
