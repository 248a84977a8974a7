/*
 * Writes suites into a temporary folder and runs them through Program.Main with SuiteRun. Each
 * test then checks the exit code, the files left on disk and the text of the output XML. The tests
 * cover the pipe-table and tab-separated formats, sections, settings, user keywords with arguments
 * and returned values, escaping, and how a folder or several paths become one run.
 */
using System.IO;
using Xunit;

namespace SyraDex.Tests
{
    /// <summary>
    /// Rules of the suite files: tables, cells, settings and suite keywords.
    /// </summary>
    public class FormatTests
    {
        [Fact]
        public void SuiteKeywordsArgumentsSettingsAndReturnedValues()
        {
            // The suite defines ${input} and refers to it as <input>. The user keyword Copy To
            // takes a required ${folder} and ${name}, which defaults to copy.txt, and assigns what
            // GetFilesList returns to ${copy}.
            var run = new SuiteRun();
            string input = run.Write("input.txt", "x");
            string suite = run.Write("suite.txt",
                "| *** Variables *** |\n" +
                $"| ${{input}} | {input} |\n" +
                "| *** Test Cases *** |\n" +
                "| Copy | [Documentation] | copies the input |\n" +
                "|  | [Setup] | CopyFile | <input> | <TestCaseFolder>setup.txt |\n" +
                "|  | Copy To | <TestCaseFolder> |\n" +
                "|  | CheckIfFileDirExists | ErrorMessage=no copy | FilePath=<copy> |\n" +
                "|  | [Teardown] | DeleteFile | <TestCaseFolder>setup.txt |\n" +
                "| *** Keywords *** |\n" +
                "| Copy To | [Arguments] | ${folder} | ${name}=copy.txt |\n" +
                "|  | [Documentation] |\n" +
                "|  | [Teardown] | DeleteFile | <input> |\n" +
                "|  | ${copy} = | GetFilesList | <folder> | <name> |\n" +
                "|  | CopyFile | <input> | <copy> |\n");

            run.Run(suite);

            Assert.Equal(0, run.ExitCode);
            // copy.txt ends up in the run folder because <TestCaseFolder> is the output file's
            // folder, and GetFilesList joins it with the default name.
            Assert.True(File.Exists(Path.Combine(run.Folder, "copy.txt")));
            Assert.Contains("=\"Setup\" =\"CopyFile\"", run.Xml);
            // The test case's [Teardown] deletes the setup.txt that its [Setup] created.
            Assert.False(File.Exists(Path.Combine(run.Folder, "setup.txt")));
        }

        [Fact]
        public void CsvCellsAreSplitByTabs()
        {
            var run = new SuiteRun();
            string input = run.Write("input.txt", "x");
            // A .csv suite splits cells on tabs. A row whose first cell is empty continues the
            // test case above it.
            string suite = run.Write("suite.csv",
                "*** Variables ***\n" +
                $"${{input}}\t{input}\n" +
                "*** Test Cases ***\n" +
                "Check\tCheckIfFileDirExists\t<input>\tno input\n" +
                $"\tCheckIfFileDirExists\t{run.Folder}/none\tsecond row ran\n");

            run.Run(suite);

            // The first check passes and the second fails, so exit code 1 together with the second
            // row's message shows that the run reached the second row.
            Assert.Equal(1, run.ExitCode);
            Assert.Contains(">second row ran<", run.Xml);
        }

        [Fact]
        public void FolderRunsItsSubfoldersAndSuiteFilesSorted()
        {
            var run = new SuiteRun();
            // Each case checks a relative path, "none", that does not exist, so every case that
            // runs passes.
            string check = "| *** Test Cases *** |\n| {0} | CheckIfFileDirNotExists | none | exists |\n";
            run.Write("suites/c.ActionCmd", string.Format(check, "Third"));
            run.Write("suites/b/inner.ActionCall", string.Format(check, "Second"));
            run.Write("suites/a.ActionCall", string.Format(check, "First"));
            run.Write("suites/notes.txt", string.Format(check, "Ignored"));

            run.Run(Path.Combine(run.Folder, "suites"));

            Assert.Equal(0, run.ExitCode);
            int first = run.Xml.IndexOf("\"First\""), second = run.Xml.IndexOf("\"Second\""), third = run.Xml.IndexOf("\"Third\"");
            // "First" before "Second" before "Third" shows that a.ActionCall, subfolder b and
            // c.ActionCmd are run sorted by name, with the subfolder in its sorted place among the
            // files. The .txt file in the folder is not run at all.
            Assert.True(first >= 0 && first < second && second < third);
            Assert.DoesNotContain("Ignored", run.Xml);
        }

        [Fact]
        public void SeveralPathsRunAsOneSuiteNamedAfterTheOutput()
        {
            var run = new SuiteRun();
            string check = "| *** Test Cases *** |\n| {0} | CheckIfFileDirNotExists | none | exists |\n";
            string one = run.Write("one.txt", string.Format(check, "First"));
            string two = run.Write("two.txt", string.Format(check, "Second"));

            run.Run(one, two);

            Assert.Equal(0, run.ExitCode);
            // Two paths become one suite named after out.xml without its extension.
            Assert.Contains("=\"out\"", run.Xml);
            Assert.Contains("=\"First\"", run.Xml);
            Assert.Contains("=\"Second\"", run.Xml);
        }

        [Fact]
        public void EscapedPipeStaysInTheCell()
        {
            var run = new SuiteRun();
            string suite = run.Write("suite.txt",
                "| *** Test Cases *** |\n" +
                $"| Check | CheckIfFileDirExists | {run.Folder}/none | left \\| right |\n");

            run.Run(suite);

            Assert.Contains(">left | right<", run.Xml);
        }

        [Fact]
        public void SuiteTestTeardownIsATeardownThatGoesOnAfterAFailure()
        {
            var run = new SuiteRun();
            string suite = run.Write("suite.txt",
                "| *** Settings *** |\n" +
                "| Test Teardown | Clean Up |\n" +
                "| *** Test Cases *** |\n" +
                $"| Check | CheckIfFileDirNotExists | {run.Folder}/none | exists |\n" +
                "| *** Keywords *** |\n" +
                $"| Clean Up | CheckIfFileDirExists | {run.Folder}/none | first failed |\n" +
                $"|  | CheckIfFileDirExists | {run.Folder}/none | second failed |\n");

            run.Run(suite);

            Assert.Equal(1, run.ExitCode);
            Assert.Contains("=\"Teardown\" =\"Clean Up\"", run.Xml);
            // Both failure messages are present, so the teardown keeps going after its first
            // failed row.
            Assert.Contains(">first failed<", run.Xml);
            Assert.Contains(">second failed<", run.Xml);
        }
    }
}
