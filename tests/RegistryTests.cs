/*
 * Tests the static Registry helpers against a scratch subkey under the current user's hive. xUnit
 * builds a new instance for each test, so the constructor seeds the key fresh each time and
 * Dispose removes the whole tree afterwards. The tests check that reads fall back to an empty
 * string or zero when a value or key is absent, and that an update returns the value it replaced.
 */
using System;
using Xunit;
using Win32Registry = Microsoft.Win32.Registry;

namespace Ixledor.Library.Tests
{
    public class RegistryTests : IDisposable
    {
        const string Path = @"Software\Ixledor.Library.Tests";

        public RegistryTests()
        {
            using (var key = Win32Registry.CurrentUser.CreateSubKey(Path))
            {
                key.SetValue("name", "old");
                // An Int32 passed to SetValue is stored as a DWORD, which is what ReadDword is
                // checked against.
                key.SetValue("count", 42);
            }
        }

        public void Dispose()
        {
            Win32Registry.CurrentUser.DeleteSubKeyTree(Path);
        }

        [Fact]
        public void ReadStringReturnsStoredOrEmpty()
        {
            Assert.Equal("old", Registry.ReadString(Win32Registry.CurrentUser, Path, "name"));
            Assert.Equal("", Registry.ReadString(Win32Registry.CurrentUser, Path, "missing"));
            // A missing subkey, not just a missing value, must also yield an empty string rather
            // than throw.
            Assert.Equal("", Registry.ReadString(Win32Registry.CurrentUser, Path + @"\missing", "name"));
        }

        [Fact]
        public void UpdateStringSetsAndReturnsOld()
        {
            Assert.Equal("old", Registry.UpdateString(Win32Registry.CurrentUser, Path, "name", "new"));
            // Reads the value back through the Win32 key, so the write is confirmed without
            // relying on Registry itself.
            using (var key = Win32Registry.CurrentUser.OpenSubKey(Path))
                Assert.Equal("new", key.GetValue("name"));
        }

        [Fact]
        public void ReadDwordReturnsStoredOrZero()
        {
            Assert.Equal(42, Registry.ReadDword(Win32Registry.CurrentUser, Path, "count"));
            Assert.Equal(0, Registry.ReadDword(Win32Registry.CurrentUser, Path, "missing"));
        }
    }
}
