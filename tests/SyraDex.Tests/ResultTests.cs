/*
 * Runs small suites through SuiteRun and checks what the run leaves behind: keyword entries in the
 * log4j log, error messages in the XML for bad rows, and the value that <TestCaseFolder> gives a
 * suite.
 */
using Xunit;

namespace SyraDex.Tests
{
    /// <summary>
    /// What a run leaves behind: the log and the values it gives a suite.
    /// </summary>
    public class ResultTests
    {
        [Fact]
        public void LogNamesEachKeywordThatRuns()
        {
            var run = new SuiteRun();
            string suite = run.Write("suite.txt",
                "| *** Test Cases *** |\n" +
                $"| Check | CheckIfFileDirNotExists | {run.Folder}/none | exists |\n");

            run.Run(suite);

            // Each keyword that runs is logged as a message that starts with "- " and its name.
            Assert.Contains("<log4j:message>- CheckIfFileDirNotExists ", run.Log);
        }

        [Theory]
        [InlineData("| Check | CheckIfFileDirExists |none | x |", "Line 2 Error: Piped cell does not use &lt;&gt; tags and is empty")]
        [InlineData("| Check | No Such Keyword |", "Keyword 'No Such Keyword' not found in active libraries")]
        [InlineData("| Check | CopyFile | input.txt |", "The given key 'destpath' was not present in the dictionary.")]
        public void ErrorsFailTheRunWithTheirMessage(string row, string message)
        {
            var run = new SuiteRun();
            string suite = run.Write("suite.txt", "| *** Test Cases *** |\n" + row + "\n");

            run.Run(suite);

            Assert.Equal(1, run.ExitCode);
            Assert.Contains(">" + message + "<", run.Xml);
        }

        [Fact]
        public void TestCaseFolderIsTheOutputFilesFolder()
        {
            var run = new SuiteRun();
            run.Write("input.txt", "x");
            string suite = run.Write("suite.txt",
                "| *** Test Cases *** |\n" +
                "| Check | CheckIfFileDirExists | <TestCaseFolder>input.txt | not found |\n");

            run.Run(suite);

            Assert.Equal(0, run.ExitCode);
        }
    }
}
