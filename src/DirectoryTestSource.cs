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
        string suiteName = default;
        var entries = new List<string>();

        entries.AddRange(Directory.GetDirectories(directory));
        entries.AddRange(Directory.GetFiles(directory, "*.ActionCall"));
        entries.AddRange(Directory.GetFiles(directory, "*.ActionCmd"));

        entries.Sort();

        suiteName = Path.GetFileName(directory);

        return Build(suiteName, entries.ToArray());
    }

    public static DirectoryTestSource Build(string name, string[] paths)
    {
        string path = default;
        var children = new List<TestSuiteBase>();

        TestSuiteBase child = default;
        string[] items = default;
        int index = default;
        items = paths;

        for (index = 0; index < items.Length; index++)
        {
            path = items[index];
            child = TestSuiteBase.FromPath(path);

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
