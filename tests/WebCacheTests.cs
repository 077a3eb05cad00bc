/*
 * Tests WebCache's removal methods against plain text files in a private temporary directory. Each
 * test writes an entries file and a cookies file, one URL per line, and points the WEBCACHE_DIR
 * environment variable at that directory so WebCache reads and rewrites them. Each test then
 * compares the count a call returns with the lines that remain in both files, and Dispose deletes
 * the directory.
 */
using System;
using System.IO;
using Xunit;

namespace Ixledor.Library.Tests
{
    public class WebCacheTests : IDisposable
    {
        static readonly string[] Entries = { "http://a.com/", "http://a.com/page", "http://b.com/" };
        static readonly string[] Cookies = { "http://a.com/", "http://b.com/" };
        /// <summary>
        /// A random name gives each test instance its own directory.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public WebCacheTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllLines(Path.Combine(dir, "entries"), Entries);
            File.WriteAllLines(Path.Combine(dir, "cookies"), Cookies);
            // The variable is process-wide, so every WebCache call made after this point uses this
            // directory.
            Environment.SetEnvironmentVariable("WEBCACHE_DIR", dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Compares whole files line by line, so both content and order of the remaining lines must
        /// match.
        /// </summary>
        void AssertLeft(string[] entries, string[] cookies)
        {
            Assert.Equal(entries, File.ReadAllLines(Path.Combine(dir, "entries")));
            Assert.Equal(cookies, File.ReadAllLines(Path.Combine(dir, "cookies")));
        }

        [Fact]
        public void RemoveDropsEqualEntriesOnly()
        {
            Assert.Equal(1, WebCache.Remove("http://a.com/"));
            AssertLeft(new[] { "http://a.com/page", "http://b.com/" }, Cookies);
        }

        [Fact]
        public void RemoveEntriesUnderDropsEntriesByPrefix()
        {
            Assert.Equal(2, WebCache.RemoveEntriesUnder("http://a.com/"));
            AssertLeft(new[] { "http://b.com/" }, Cookies);
        }

        [Fact]
        public void RemoveCookiesUnderDropsCookiesByPrefix()
        {
            Assert.Equal(1, WebCache.RemoveCookiesUnder("http://a.com/"));
            AssertLeft(Entries, new[] { "http://b.com/" });
        }

        [Fact]
        public void RemoveAllUnderDropsBoth()
        {
            // The two matching entries plus one matching cookie give a total of 3.
            Assert.Equal(3, WebCache.RemoveAllUnder("http://a.com/"));
            AssertLeft(new[] { "http://b.com/" }, new[] { "http://b.com/" });
        }

        [Fact]
        public void UnmatchedUrlDropsNothing()
        {
            Assert.Equal(0, WebCache.RemoveAllUnder("http://c.com/"));
            AssertLeft(Entries, Cookies);
        }
    }
}
