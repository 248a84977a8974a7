/*
 * Base for a tree of test suites, where each node has a name, an abstract source and database
 * factory, and child suites. FromPath picks a file-based or directory-based suite from the given
 * path.
 */
using System.Collections.Generic;
using System;
using System.IO;
using NorbeRio.SyraDex;

abstract class TestSuiteBase : IInputTestSuite
{
    public abstract string Source
    {
        get;
    }
    internal abstract TestCaseDatabase CreateDatabase();
    public string Name
    {
        get { return name; }
        private set { name = value; }
    }
    public IEnumerable<IInputTestSuite> EnumerateChildren
    {
        get
        {
            return this.children;
        }
    }
    public bool HasChildren { get { return this.children.Count > 0; } }
    /// <summary>
    /// A null children list is replaced by an empty one, so HasChildren and EnumerateChildren work
    /// without null checks.
    /// </summary>
    protected TestSuiteBase(string name, List<TestSuiteBase> children)
    {
        this.Name = name;
        if (children == null)
            this.children = new List<TestSuiteBase>();
        else
            this.children = children;
    }

    public static TestSuiteBase FromPath(string pathOrDatabaseName)
    {
        if (IsFile(pathOrDatabaseName))
            return FileTestSource.FromFile(pathOrDatabaseName);
        else
            return DirectoryTestSource.FromDirectory(pathOrDatabaseName);
    }
    /// <summary>
    /// A path counts as a file only if it exists and has an extension; an existing file without an
    /// extension is handed to the directory source instead.
    /// </summary>
    public static bool IsFile(string path)
    {
        FileInfo fi = new FileInfo(path);
        if (!fi.Exists)
            return false;
        if (String.IsNullOrEmpty(fi.Extension))
            return false;
        return true;
    }
    private List<TestSuiteBase> children;
    private string name;
}
