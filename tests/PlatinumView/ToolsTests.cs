/*
 * Exercises three PlatinumTools helpers with xUnit facts: folder deletion that spares listed
 * files, a multiple check with negative values, and an order-insensitive comparison of int lists.
 */
using System.Collections.Generic;
using System.IO;
using PlatinumView;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests.PlatinumView
{
    /// <summary>
    /// PlatinumTools helpers the jobs rest on: the backup folder cleaning, the tomography kV step
    /// check and the selectors' comparison of selectable sets.
    /// </summary>
    public class ToolsTests
    {
        [Fact]
        public void CleaningKeepsAProtectedFileInASubfolderAndItsFolder()
        {
            // A random name under the temp path keeps each run's folder apart from other runs.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string sub = Directory.CreateDirectory(Path.Combine(root, "logs")).FullName;
            string kept = Path.Combine(sub, "supervision.log");
            File.WriteAllText(kept, "kept");
            File.WriteAllText(Path.Combine(sub, "old.log"), "old");
            try
            {
                // The protected set holds the same full path string the kept file was written to.
                PlatinumTools.deleteDirectoryRecursively(root, new HashSet<string> { kept });

                Assert.True(File.Exists(kept));
                Assert.False(File.Exists(Path.Combine(sub, "old.log")));
            }
            finally
            {
                // Runs even when an assertion fails, removing the kept file along with the whole
                // tree.
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ANegativeExactMultipleIsAMultiple()
        {
            // -6 is -2 times 3, while -7 lies one away from any multiple of 3.
            Assert.True(PlatinumTools.isMultiple(-6, 3));
            Assert.False(PlatinumTools.isMultiple(-7, 3));
        }

        [Fact]
        public void ValueCollectionsWithAnItemTheFirstLacksDiffer()
        {
            Assert.False(PlatinumTools.AreCollectionsEqual(new List<int> { 1, 2 }, new List<int> { 2, 3 }));
            Assert.False(PlatinumTools.AreCollectionsEqual(new List<int> { 0, 1 }, new List<int> { 0, 2 }));
            // The same items in another order count as equal.
            Assert.True(PlatinumTools.AreCollectionsEqual(new List<int> { 2, 1 }, new List<int> { 1, 2 }));
        }
    }
}
