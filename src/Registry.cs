/*
 * Reads, writes and deletes registry strings, DWORDs, keys and values under a given root key, with
 * a way to reach the 64-bit registry view. The public helpers either use RegistryKey directly or
 * go through the private OpenSubKey and CreateSubKey. Those call advapi32 with an extra access
 * flag, then wrap the raw handle back into a RegistryKey by reflection: GetHkey pulls a handle out
 * of a key, and CreateRegistryKey builds a key around a handle. Reads try the default view first
 * and then the 64-bit view, while creating writes and deletes go straight to the 64-bit view. Each
 * public helper catches every exception and returns its default.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace Ixledor.Library
{
    public class Registry
    {
        /// <summary>
        /// Returns 0 on success or a Win32 error code otherwise; the opened handle comes back
        /// through phkResult.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern int RegOpenKeyEx(
            IntPtr hKey,
            string subKey,
            int ulOptions,
            int samDesired,
            out int phkResult);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegCreateKeyEx(
            IntPtr hkey,
            string lpSubKey,
            int Reserved,
            string lpClass,
            RegOption dwOptions,
            int samDesired,
            IntPtr lpSecurityAttributes,
            out int phkResult,
            out int lpdwDisposition);

        public struct SECURITY_ATTRIBUTES
        {
            public Int32 nLength;
            public IntPtr lpSecurityDescriptor;
            public Int32 bInheritHandle;
        }

        public enum RegOption
        {
            NonVolatile = 0x0,
            Volatile = 0x1,
            CreateLink = 0x2,
            BackupRestore = 0x4,
            OpenLink = 0x8
        }

        /// <summary>
        /// Access masks passed as samDesired; WOW64_64Key is OR'd onto Read or Write so that the
        /// call targets the 64-bit registry view.
        /// </summary>
        public enum RegSAM
        {
            QueryValue = 0x00000001,
            SetValue = 0x00000002,
            CreateSubKey = 0x00000004,
            EnumerateSubKeys = 0x00000008,
            Notify = 0x00000010,
            CreateLink = 0x00000020,
            WOW64_32Key = 0x00000200,
            WOW64_64Key = 0x00000100,
            WOW64_Res = 0x00000300,
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000F003F
        }

        /// <summary>
        /// Disposition codes that RegCreateKeyEx reports: a new key was created or an existing one
        /// was opened.
        /// </summary>
        public enum RegResult
        {
            CreatedNewKey = 0x00000001,
            OpenedExistingKey = 0x00000002
        }

        /// <summary>
        /// Opens subkey with either Read or Write access, never both, plus otherFlags. Returns null
        /// if key is null or has no handle, and throws with the Win32 code as the inner exception
        /// on any nonzero result. The returned key owns its handle, so Close releases it.
        /// </summary>
        private static RegistryKey OpenSubKey(RegistryKey key, string subkey, bool writable, RegSAM otherFlags)
        {
            if (key == null || GetHkey(key) == IntPtr.Zero)
                return null;

            int rights = (int)RegSAM.Read;
            if (writable)
                rights = (int)RegSAM.Write;

            int result;
            int ret = RegOpenKeyEx(GetHkey(key), subkey, 0, rights | (int)otherFlags, out result);
            if (ret != 0)
                throw new Exception("RegOpenKeyEx failed", new Win32Exception(ret));

            return CreateRegistryKey((IntPtr)result, writable);
        }

        /// <summary>
        /// Works like OpenSubKey, but RegCreateKeyEx makes the subkey as non-volatile when it is
        /// absent, so callers can write to paths that do not exist yet.
        /// </summary>
        private static RegistryKey CreateSubKey(RegistryKey key, string subkey, bool writable, RegSAM otherFlags)
        {
            if (key == null || GetHkey(key) == IntPtr.Zero)
                return null;

            int rights = (int)RegSAM.Read;
            if (writable)
                rights = (int)RegSAM.Write;

            int result;
            int disposition;
            //1 is new
            //2 is existing
            int ret = RegCreateKeyEx(GetHkey(key), subkey, 0, null, RegOption.NonVolatile, rights | (int)otherFlags, IntPtr.Zero, out result, out disposition);
            if (ret != 0)
                throw new Exception("RegOpenKeyEx failed", new Win32Exception(ret));

            return CreateRegistryKey((IntPtr)result, writable);
        }

        /// <summary>
        /// Reads RegistryKey's non-public hkey field by reflection and returns the raw handle; this
        /// relies on that field existing and holding a SafeHandle.
        /// </summary>
        private static IntPtr GetHkey(RegistryKey key)
        {
            FieldInfo fi = typeof(RegistryKey).GetField("hkey", BindingFlags.NonPublic | BindingFlags.Instance);

            return ((SafeHandle)fi.GetValue(key)).DangerousGetHandle();
        }

        /// <summary>
        /// Invokes the non-public SafeRegistryHandle(IntPtr, bool) and
        /// RegistryKey(SafeRegistryHandle, bool) constructors; with ownsHandle true the handle is
        /// released when the resulting key is closed.
        /// </summary>
        private static RegistryKey CreateRegistryKey(IntPtr hkey, bool writable, bool ownsHandle = true)
        {
            var safeRegistryHandleType = typeof(Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid).Assembly.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");

            var safeRegistryHandle = safeRegistryHandleType.GetConstructor(
                BindingFlags.Instance | BindingFlags.NonPublic,
                null,
                new Type[] { typeof(IntPtr), typeof(bool) },
                null).Invoke(new object[] { hkey, ownsHandle });

            return (RegistryKey)typeof(RegistryKey).GetConstructor(
                BindingFlags.Instance | BindingFlags.NonPublic,
                null,
                new Type[] { safeRegistryHandleType, typeof(bool) },
                null).Invoke(new object[] { safeRegistryHandle, writable });
        }

        /// <summary>
        /// Returns the value or an empty string. For example, if the default view lacks the value,
        /// result stays empty and the 64-bit view is tried; a value that exists but is empty also
        /// triggers that retry. A non-string value makes the cast throw, and the empty string is
        /// returned.
        /// </summary>
        public static string ReadString(RegistryKey location, string path, string key)
        {
            string result = string.Empty;

            try
            {
                RegistryKey rk = location.OpenSubKey(path);

                // if the path exist
                if (rk != null)
                {
                    result = (string)rk.GetValue(key) ?? string.Empty;

                    rk.Close();
                }

                if (result == string.Empty)
                {
                    var key2 = OpenSubKey(location, path, false, RegSAM.WOW64_64Key);

                    result = (string)key2.GetValue(key) ?? string.Empty;

                    key2.Close();
                }
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        /// <summary>
        /// Returns the previous value and only writes where the path already exists, since neither
        /// branch creates keys. A non-empty old value in the default view is overwritten there;
        /// otherwise the write goes to the 64-bit view.
        /// </summary>
        public static string UpdateString(RegistryKey location, string path, string key, string value)
        {
            string result = string.Empty;

            try
            {
                RegistryKey rk = location.OpenSubKey(path, true);
                result = (string)rk?.GetValue(key) ?? string.Empty;

                if (result == string.Empty)
                {
                    //try for windows 64 bit
                    var key2 = OpenSubKey(location, path, true, RegSAM.WOW64_64Key);

                    result = (string)key2.GetValue(key) ?? string.Empty;

                    key2.SetValue(key, value);

                    key2.Close();
                }
				else
                	rk.SetValue(key, value);

                // The ?. covers a path missing from the default view, in which case rk is null and
                // only the 64-bit branch ran.
                rk?.Close();
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        /// <summary>
        /// Creates the path in the 64-bit view when absent, captures the old value (or an empty
        /// string), then stores the new one.
        /// </summary>
        public static string WriteString(RegistryKey location, string path, string key, string value)
        {
            string result = string.Empty;

            try
            {
                var rk = CreateSubKey(location, path, true, RegSAM.WOW64_64Key);

                result = (string)rk.GetValue(key) ?? string.Empty;

                rk.SetValue(key, value);

                rk.Close();
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        /// <summary>
        /// Deletes the subkey named key under path in the 64-bit view, along with all its
        /// descendants; a missing subkey or path throws and is ignored.
        /// </summary>
        public static void DeleteKey(RegistryKey location, string path, string key)
        {
            try
            {
                var rk = OpenSubKey(location, path, true, RegSAM.WOW64_64Key);

                rk.DeleteSubKeyTree(key);

                rk.Close();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Deletes the value named key under path in the 64-bit view; if the value or path is
        /// missing, the registry is left unchanged.
        /// </summary>
        public static void DeleteValue(RegistryKey location, string path, string key)
        {
            try
            {
                var rk = OpenSubKey(location, path, true, RegSAM.WOW64_64Key);

                rk.DeleteValue(key);

                rk.Close();
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Falls back to the 64-bit view only when the value is absent, not when it is 0, unlike
        /// ReadString's empty check. A value of another type, such as a QWORD that reads back as
        /// long, fails the int cast and 0 is returned.
        /// </summary>
        public static int ReadDword(RegistryKey location, string path, string key)
        {
            int result = 0;
            try
            {
                RegistryKey rk = location.OpenSubKey(path);

                object value = rk?.GetValue(key);

                rk?.Close();

                if (value != null)
                    result = (int)value;
                else
                {
                    var key2 = OpenSubKey(location, path, false, RegSAM.WOW64_64Key);

                    result = (int)(key2.GetValue(key) ?? 0);

                    key2.Close();
                }
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        /// <summary>
        /// Creates the path in the 64-bit view if needed and stores an int, which SetValue writes
        /// as a DWORD; the returned string is empty in every case.
        /// </summary>
        public static string WriteDword(RegistryKey location, string path, string key, int value)
        {
            string result = string.Empty;
            try
            {
                var rk = CreateSubKey(location, path, true, RegSAM.WOW64_64Key);

                rk.SetValue(key, value);

                rk.Close();
            }
            catch (Exception ex)
            {
            }

            return result;
        }
    }
}
