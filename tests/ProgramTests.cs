/*
 * Runs the executable end to end through the helper, one scenario per test, and checks fragments
 * of its captured output. The scenarios are the version after the library loads, usage text for
 * help and bad options, header and field details for a sample shapefile, lookup through an
 * alternate directory, a missing shapefile, a refused unlock, and a missing library.
 */
using System.IO;
using Xunit;

namespace DLLtester.Tests
{
    public class ProgramTests
    {
        const string Usage = "Usage: DLLtester /n[=value] ...";

        [Fact]
        public void VersionIsPrintedAfterTheLibraryLoads()
        {
            // After splitting on newlines, index 1 is the second line of output and index 2 the
            // third; the first line is not checked.
            string[] lines = DLLtester.Run("/3").Split('\n');

            Assert.Equal("Loaded DLL", lines[1]);
            Assert.StartsWith("a2c32", lines[2]);
        }

        [Theory]
        [InlineData("")]
        [InlineData("/?")]
        [InlineData("/help")]
        public void NoArgumentOrHelpPrintsUsageAndEnds(string arguments)
        {
            string output = DLLtester.Run(arguments);

            Assert.Contains(Usage, output);
            // The output must end with the usage example's closing line, so nothing is printed
            // after the usage text.
            Assert.EndsWith("Somefile.shp\"\n", output);
        }

        [Theory]
        [InlineData("/9")]
        [InlineData("/0")]
        [InlineData("x")]
        public void UnknownOrShortOptionPrintsUsageAndAppliesNoOption(string option)
        {
            // The valid /4 option comes before the bad one, so its missing report shows that one
            // bad option stops earlier options from being applied as well.
            string output = DLLtester.Run("/4=" + DLLtester.Shapefile + " " + option);

            Assert.Contains("Incorrect parameter usage: " + option + "\n", output);
            Assert.Contains(Usage, output);
            Assert.DoesNotContain("Get Info on Shapefile", output);
        }

        [Fact]
        public void ShapefileInfoReportsHeaderAndFields()
        {
            string output = DLLtester.Run("/4=" + DLLtester.Shapefile);

            Assert.Contains("return value is 1\n", output);
            Assert.Contains("info.xmin == -3\ninfo.ymin == 2\ninfo.xmax == 5\ninfo.ymax == 7\n"
                            + "info.nrecords == 3\ninfo.ndbase_fields == 2\n", output);
            Assert.Contains("Name  : NAME\nType  : C\nLength: 10\nDecimal Places: 0\n", output);
            Assert.Contains("Name  : VALUE\nType  : N\nLength: 8\nDecimal Places: 2\n", output);
        }

        [Fact]
        public void AlternateDirectoryFindsAShapefileByName()
        {
            // The bare name given to /4 is found only through the directory set by /2.
            string output = DLLtester.Run("/2=" + Path.GetDirectoryName(DLLtester.Shapefile) + " /4=points.shp");

            Assert.Contains("return value is 1\n", output);
            Assert.Contains("info.nrecords == 3\n", output);
        }

        [Fact]
        public void MissingShapefileReportsNothing()
        {
            string output = DLLtester.Run("/4=missing.shp");

            Assert.Contains("return value is 0\n", output);
            // The zero counts must be the final lines, so no field details are printed for a
            // missing file.
            Assert.EndsWith("info.nrecords == 0\ninfo.ndbase_fields == 0\n", output);
        }

        [Fact]
        public void UnlockRefusesEveryCodeSoExecStaysLocked()
        {
            string output = DLLtester.Run("/1=DEVMODE /0=" + DLLtester.Shapefile);

            Assert.Contains("Return code from attempt to unlock is 0\n", output);
            Assert.Contains("\nParameter: " + DLLtester.Shapefile + "\nReturn from exec() is: 0\n", output);
        }

        [Fact]
        public void MissingLibraryIsReportedAndEnds()
        {
            string output = DLLtester.Run("/3", withLibrary: false);

            Assert.Contains("The dll a2c32.dll could not be found.\n", output);
            Assert.DoesNotContain("Loaded DLL", output);
        }
    }
}
