/*
 * Declares entry points exported by NativeLibrary.dll, each taking one URI string and returning an
 * int. MarshalAs LPStr passes the string as an ANSI char pointer regardless of CharSet.Auto, and
 * SetLastError lets callers read Marshal.GetLastWin32Error afterwards.
 */
using System.Runtime.InteropServices;

namespace Ixledor.Library
{
    public class WebCache
    {
        [DllImport("NativeLibrary.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int Remove([MarshalAs(UnmanagedType.LPStr)] string fileLocationURI);

        [DllImport("NativeLibrary.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int RemoveEntriesUnder([MarshalAs(UnmanagedType.LPStr)] string fileLocationURI);

        [DllImport("NativeLibrary.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int RemoveCookiesUnder([MarshalAs(UnmanagedType.LPStr)] string fileLocationURI);

        [DllImport("NativeLibrary.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int RemoveAllUnder([MarshalAs(UnmanagedType.LPStr)] string fileLocationURI);
    }
}
