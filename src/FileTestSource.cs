/*
 * Represents one test file as a suite with no children, named after the file without its
 * extension; each CreateDatabase call reads the file again.
 */
using System.IO;
using NorbeRio.SyraDex;

class FileTestSource : TestSuiteBase
{
    public string SourcePath { get; private set; }

    public override string Source
    {
        get
        {
            return SourcePath;
        }
    }

    protected FileTestSource(string name, string sourcePath)
        : base(name, null)
    {
        this.SourcePath = sourcePath;
    }

    public static FileTestSource FromFile(string path)
    {
        var fileName = Path.GetFileNameWithoutExtension(path);
        return new FileTestSource(fileName, path);
    }

    internal override TestCaseDatabase CreateDatabase()
    {
        var textFile = TestCaseTextFile.Create(this.SourcePath);

        // The table must be loaded before Database is read, since that fills it from the file.
        textFile.LoadTable();

        return textFile.Database;
    }
}
