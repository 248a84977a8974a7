/*
 * Runs each file keyword through a real suite and checks the file system afterwards. ArgAsBool is
 * tested directly on an ActionCall built with only its arguments set.
 */
using System.IO;
using NorbeRio.SyraDex;
using Xunit;

namespace SyraDex.Tests
{
    /// <summary>
    /// The file keywords and the argument rules they rest on.
    /// </summary>
    public class KeywordTests
    {
        [Fact]
        public void CopyFolderMoveFileAndDeleteFile()
        {
            var run = new SuiteRun();
            run.Write("tree/sub/file.txt", "x");
            string f = run.Folder;
            // CopyFolder copies the whole tree. MoveFile then moves the nested copy away, the next
            // row confirms it is gone, and DeleteFile removes it from where it was moved.
            string suite = run.Write("suite.txt",
                "| *** Test Cases *** |\n" +
                $"| Files | CopyFolder | {f}/tree | {f}/copy |\n" +
                $"|  | MoveFile | {f}/copy/sub/file.txt | {f}/moved.txt |\n" +
                $"|  | CheckIfFileDirNotExists | {f}/copy/sub/file.txt | not moved |\n" +
                $"|  | DeleteFile | {f}/moved.txt |\n");

            run.Run(suite);

            Assert.Equal(0, run.ExitCode);
            Assert.True(Directory.Exists(Path.Combine(f, "copy", "sub")));
            Assert.False(File.Exists(Path.Combine(f, "moved.txt")));
            // The source tree is untouched, so CopyFolder copied it rather than moving it.
            Assert.True(File.Exists(Path.Combine(f, "tree", "sub", "file.txt")));
        }

        [Fact]
        public void DeleteFolderRemovesTheFolder()
        {
            var run = new SuiteRun();
            run.Write("old/inner/file.txt", "x");
            string suite = run.Write("suite.txt",
                "| *** Test Cases *** |\n" +
                $"| Delete | DeleteFolder | {run.Folder}/old |\n");

            run.Run(suite);

            Assert.Equal(0, run.ExitCode);
            Assert.False(Directory.Exists(Path.Combine(run.Folder, "old")));
        }

        [Fact]
        public void GetFilesListJoinsTheFolderAndNames()
        {
            var run = new SuiteRun();
            run.Write("sub/a.txt", "x");
            string suite = run.Write("suite.txt",
                "| *** Test Cases *** |\n" +
                $"| Join | ${{path}} = | GetFilesList | {run.Folder} | sub | a.txt |\n" +
                "|  | CheckIfFileDirExists | <path> | not joined |\n");

            run.Run(suite);

            Assert.Equal(0, run.ExitCode);
        }

        [Fact]
        public void FileCheckWithoutAMessageReportsWhatItExpected()
        {
            var run = new SuiteRun();
            string suite = run.Write("suite.txt",
                "| *** Test Cases *** |\n" +
                $"| Check | CheckIfFileDirExists | {run.Folder}/none | ErrorMessage= |\n");

            run.Run(suite);

            Assert.Equal(1, run.ExitCode);
            Assert.Contains($">expected file [{run.Folder}/none] to exist<", run.Xml);
        }

        [Theory]
        [InlineData("yes", true)]
        [InlineData("no", false)]
        [InlineData("false", false)]
        public void ArgAsBoolReadsTheBooleansItsMessageNames(string text, bool expected)
        {
            var args = new ProcessedArgs();
            args["flag"] = text;

            // Only the arguments are given; every other part of the ActionCall is null. "yes"
            // reads as true, while "no" and "false" read as false.
            Assert.Equal(expected, ActionCall.Create(null, null, null, args, null).ArgAsBool("flag"));
        }
    }
}
