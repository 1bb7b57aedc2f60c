/*
 * Runs the psHMAC export against temporary files and checks both the status code it returns and
 * the text it leaves in the file. Each test finds the export by reflection, so the psHMAC assembly
 * must be loadable by name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace psHMAC.Tests
{
    public class psHMACTests
    {
        //Calls the method whose DllExport attribute names "ComputeHash", as example/ does
        static int ComputeHash(String hashKey, String FilePath)
        {
            // First throws InvalidOperationException when no method has an attribute whose
            // ExportName is ComputeHash, so the test fails before any file is touched.
            MethodInfo export = Assembly.Load("psHMAC").GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .First(m => m.GetCustomAttributes(false).Any(a => "ComputeHash".Equals(a.GetType().GetProperty("ExportName")?.GetValue(a, null))));
            return (int)export.Invoke(null, new object[] { hashKey, FilePath });
        }

        [Fact]
        public void SignsTextLessFinalCharacterAndCarriageReturns()
        {
            String path = Path.GetTempFileName();
            File.WriteAllText(path, "The quick brown fox\r jumps over the lazy dog.");
            Assert.Equal(0, ComputeHash("key", path));
            // The file is rewritten in place: the final period is gone, the carriage return stays,
            // and a 40-character uppercase hex string is appended.
            Assert.Equal("The quick brown fox\r jumps over the lazy dogDE7C9B85B8B78AA6BC8A7A36F70A90701C9DB4D9", File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void ReportsStatusCodes()
        {
            String path = Path.GetTempFileName();
            // A path that does not exist gives status 1.
            Assert.Equal(1, ComputeHash("key", path + ".missing"));
            File.WriteAllText(path, "x");
            // A one-character file has nothing left once its final character is dropped, giving 3.
            Assert.Equal(3, ComputeHash("key", path));
            //Only carriage returns remain once the final character is left out
            File.WriteAllText(path, "\r\n");
            Assert.Equal(3, ComputeHash("key", path));
            // Here status 3 leaves the file as it was.
            Assert.Equal("\r\n", File.ReadAllText(path));
            //Held open elsewhere: the read succeeds, the write raises an IOException
            File.WriteAllText(path, "ab");
            // FileShare.Read allows other readers but denies writers, so the export can read the
            // file but not write it, and returns 2.
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal(2, ComputeHash("key", path));
            }
            File.Delete(path);
        }
    }
}
