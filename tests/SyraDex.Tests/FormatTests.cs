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
            Assert.Contains(">first failed<", run.Xml);
            Assert.Contains(">second failed<", run.Xml);
        }
    }
}
