/*
 * Round-trips a JSON value containing '=' through a write and a fresh IniFile. The value survives
 * because only the first '=' splits a line, and keys or sections that are missing read as absent.
 */
using SharedGenericComponents;
using System.IO;
using Xunit;

namespace Tracker.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void aWrittenValueIsSavedAtOnceAndReadBackAsItWas()
        {
            string path = Path.GetTempFileName();
            new IniFile(path).Write("list", "[{\"id\":\"a=b\"}]", "section");

            IniFile reloaded = new IniFile(path);
            Assert.Equal("[{\"id\":\"a=b\"}]", reloaded.Read("list", "section"));
            Assert.True(reloaded.KeyExists("list", "section"));
            Assert.False(reloaded.KeyExists("list", "other"));
            Assert.Equal("", reloaded.Read("missing", "section"));
            File.Delete(path);
        }
    }
}
