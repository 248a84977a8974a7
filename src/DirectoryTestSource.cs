/*
 * Builds a suite tree from a folder. FromDirectory collects its subfolders and its .ActionCall and
 * .ActionCmd files, sorts them and hands them to Build. Build turns each path into a child through
 * TestSuiteBase.FromPath. The suite itself has an empty Source, and its own database starts empty.
 */
using System.Collections.Generic;
using System.IO;
using NorbeRio.SyraDex;

class DirectoryTestSource : TestSuiteBase
{
    protected string SourceName { get; private set; }

    public override string Source
    {
        get
        {
            return SourceName;
        }
    }

    private DirectoryTestSource(string name, string sourceName, List<TestSuiteBase> children)
        : base(name, children)
    {
        SourceName = sourceName;
    }

    public static DirectoryTestSource FromDirectory(string directory)
    {
        var entries = new List<string>();

        entries.AddRange(Directory.GetDirectories(directory));
        entries.AddRange(Directory.GetFiles(directory, "*.ActionCall"));
        entries.AddRange(Directory.GetFiles(directory, "*.ActionCmd"));

        // Sorting merges folders and both file kinds into one list ordered by full path, so
        // children keep a stable order.
        entries.Sort();

        string suiteName = Path.GetFileName(directory);

        return Build(suiteName, entries.ToArray());
    }

    public static DirectoryTestSource Build(string name, string[] paths)
    {
        var children = new List<TestSuiteBase>();

        for (int index = 0; index < paths.Length; index++)
        {
            TestSuiteBase child = TestSuiteBase.FromPath(paths[index]);

            // Paths for which FromPath returns null are skipped, so the suite can have fewer
            // children than paths.
            if (child != null)
            {
                children.Add(child);
            }
        }

        return new DirectoryTestSource(name, string.Empty, children);
    }

    internal override TestCaseDatabase CreateDatabase()
    {
        return new TestCaseDatabase();
    }
}
