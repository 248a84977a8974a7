/*
 * Input parsers that start from a suite loaded from the file system. FileBasedInputParser keeps
 * the startup suite given at construction and returns it from GetStartupSuite, and
 * TextFileInputParser builds that suite from a single path or from a named set of files and paths.
 * Loading a suite's data casts it to TestSuiteBase and asks it to create its database.
 */
using log4net.Appender;

namespace NorbeRio.SyraDex
{
    public abstract class FileBasedInputParser : IInputTableParser
    {
        private TestSuiteBase m_StartupFile;

        internal FileBasedInputParser(TestSuiteBase startupFile)
        {
            m_StartupFile = startupFile;
        }

        public IInputTestSuite GetStartupSuite()
        {
            return m_StartupFile;
        }

        public abstract TestCaseDatabase LoadSuiteData(IInputTestSuite suite);
    }

    public class TextFileInputParser : FileBasedInputParser
    {
        private TextFileInputParser(TestSuiteBase startupFile) : base(startupFile)
        {
        }

        public static TextFileInputParser Create(string startupFileOrPath)
        {
            TestSuiteBase _startupFile = TestSuiteBase.FromPath(startupFileOrPath);
            // No parser is created when the suite cannot be built; the overload below follows the
            // same rule.
            if (_startupFile == null)
            {
                return null;
            }
            return new TextFileInputParser(_startupFile);
        }

        public static TextFileInputParser Create(string name, string[] filesAndPaths)
        {
            DirectoryTestSource _startupFile = DirectoryTestSource.Build(name, filesAndPaths);
            if (_startupFile == null)
            {
                return null;
            }
            return new TextFileInputParser(_startupFile);
        }

        public override TestCaseDatabase LoadSuiteData(IInputTestSuite suite)
        {
            // The suite must be a TestSuiteBase, as GetStartupSuite returns; any other
            // IInputTestSuite makes the cast throw.
            return ((TestSuiteBase)suite).CreateDatabase();
        }
    }
}
