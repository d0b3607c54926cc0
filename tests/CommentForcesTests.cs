/*
 * Tests CommentForces.AddForceComments against small symbol files written to fresh temporary
 * folders, checking the Symbol and Comment set on each force, or "No symbol" where none is found.
 * Forces builds a new list on every call, so no test sees another test's changes.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Sharp7;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Names forces from a symbol file that the tests write to a temporary folder.
    /// </summary>
    public class CommentForcesTests
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<ForceJob> Forces()
        {
            return new List<ForceJob>
            {
                new ForceJob { ForceType = "M", ByteAdress = 10, BitAdress = 3 },
                new ForceJob { ForceType = "MB", ByteAdress = 20 },
                new ForceJob { ForceType = "Q", ByteAdress = 4, BitAdress = 0 },
            };
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddForceCommentsNamesEachForceFromItsRow()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string path = Path.Combine(folder, "symbols.asc");
            // Rows are tab-separated number, address, symbol and comment. M10.3 appears twice, and
            // the assertions expect the first of those rows, MotorOn, to win.
            File.WriteAllLines(path, new[] { "1\tMB20\tSpeed\tConveyor speed", "2\tM10.3\tMotorOn\tStarts the motor", "3\tM10.3\tLater\tNot taken" });

            List<ForceJob> named = new CommentForces().AddForceComments(path, Forces());

            // Results follow the order of the input list, not the file: M10.3 first, then MB20,
            // then Q4.0, which has no row and so gets "No symbol" in both fields.
            Assert.Equal(new[] { "MotorOn", "Speed", "No symbol" }, named.ConvertAll(f => f.Symbol));
            Assert.Equal(new[] { "Starts the motor", "Conveyor speed", "No symbol" }, named.ConvertAll(f => f.Comment));
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddForceCommentsGivesNoSymbolForAnotherFileTypeOrAnEmptyFile()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // This .txt file holds the same M10.3 row that is named from the .asc file above, yet
            // every force here is expected to stay unnamed.
            string text = Path.Combine(folder, "symbols.txt");
            File.WriteAllLines(text, new[] { "1\tM10.3\tMotorOn\tStarts the motor" });
            // An empty file whose extension is .ASC in upper case.
            string empty = Path.Combine(folder, "empty.ASC");
            File.WriteAllText(empty, "");

            foreach (string path in new[] { text, empty })
            {
                List<ForceJob> named = new CommentForces().AddForceComments(path, Forces());
                Assert.All(named, f => Assert.Equal(("No symbol", "No symbol"), (f.Symbol, f.Comment)));
            }
        }
    }
}
