/*
 * Runs whole suites through Program.Main with SuiteRun and checks the exit codes: 0 for a pass,
 * with the copied file, the XML and the success line in the log; 1 for a failed check, with its
 * message in the XML; and 2 for too few arguments.
 */
using System.IO;
using Xunit;

namespace SyraDex.Tests
{
    public class StartTests
    {
        [Fact]
        public void PassingSuiteExitsZeroAndWritesResultsAndLog()
        {
            var run = new SuiteRun();
            string source = run.Write("input.txt", "data");
            string copy = Path.Combine(run.Folder, "copy.txt");
            string suite = run.Write("suite.txt",
                "| *** Variables *** |\n" +
                $"| ${{source}} | {source} |\n" +
                "| *** Test Cases *** |\n" +
                $"| Copy | CopyFile | <source> | {copy} |\n" +
                $"|  | CheckIfFileDirExists | {copy} | copy is missing |\n");

            run.Run(suite);

            Assert.Equal(0, run.ExitCode);
            Assert.True(File.Exists(copy));
            Assert.Contains("CheckIfFileDirExists", run.Xml);
            // This is the text of StringTable.TestsCompletedSuccessfully, which a passing run
            // writes to the log.
            Assert.Contains("Tests completed successfully", run.Log);
        }

        [Fact]
        public void FailingFileCheckExitsOneWithItsMessage()
        {
            var run = new SuiteRun();
            string suite = run.Write("suite.txt",
                "| *** Test Cases *** |\n" +
                $"| Check | CheckIfFileDirExists | {Path.Combine(run.Folder, "none.txt")} | the report is missing |\n");

            run.Run(suite);

            Assert.Equal(1, run.ExitCode);
            Assert.Contains(">the report is missing<", run.Xml);
        }

        [Fact]
        public void TooFewArgumentsPrintUsageAndExitTwo()
        {
            // With only the output file and the log folder there is no suite, so Main prints the
            // usage and returns before touching any file.
            Assert.Equal(2, Program.Main(new[] { "out.xml", "logs" }));
        }
    }
}
