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

            Assert.Contains("<log4j:message>- CheckIfFileDirNotExists ", run.Log);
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
