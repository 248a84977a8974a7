/*
 * Gives each test its own temporary folder. Write puts files into it, creating subfolders as
 * needed. Run calls Program.Main with out.xml and a logs folder inside that folder, then stores
 * the exit code, the XML text and the combined text of every log file.
 */
using System.IO;
using System.Linq;

namespace SyraDex.Tests
{
    /// <summary>
    /// A temporary folder with suite files, run through the program's own start.
    /// </summary>
    public sealed class SuiteRun
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("syradex").FullName;
        public int ExitCode;
        public string Xml;
        public string Log;

        public string Write(string name, string text)
        {
            string path = Path.Combine(Folder, name);
            // Creates parent folders so names such as "suites/b/inner.ActionCall" work.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public SuiteRun Run(params string[] suites)
        {
            string logs = Path.Combine(Folder, "logs");
            // Arguments are given in Main's positional order, output file then log folder then
            // suites, and --debug is never passed.
            ExitCode = Program.Main(new[] { Path.Combine(Folder, "out.xml"), logs }.Concat(suites).ToArray());
            Xml = File.ReadAllText(Path.Combine(Folder, "out.xml"));
            // Reads every file under logs at any depth and joins them in the order GetFiles
            // returns. GetFiles throws if the run created no logs folder.
            Log = string.Concat(Directory.GetFiles(logs, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
            return this;
        }
    }
}
