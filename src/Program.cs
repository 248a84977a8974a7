using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using NorbeRio.SyraDex;

public class Program
{
    public static int Main(string[] args)
    {
        bool debug = args.Contains("--debug");
        string[] paths = args.Where(a => a != "--debug").ToArray();
        if (paths.Length < 3)
        {
            Console.WriteLine("Usage: SyraDex OUTPUT.xml LOGFOLDER SUITE [SUITE ...] [--debug]");
            return 2;
        }

        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        string[] suites = paths.Skip(2).ToArray();
        TextFileInputParser parser = suites.Length == 1
            ? TextFileInputParser.Create(suites[0])
            : TextFileInputParser.Create(Path.GetFileNameWithoutExtension(paths[0]), suites);

        ExecutionStatus status;
        using (KdTestProcessor processor = KdTestProcessor.Create(parser, Path.GetFullPath(paths[0]), Path.GetFullPath(paths[1]), debug))
        {
            while ((status = processor.Process()) != ExecutionStatus.Passed && status != ExecutionStatus.Failed)
            {
                if (status == ExecutionStatus.NeedMessagePump)
                    Thread.Sleep(10);
            }
        }

        Console.WriteLine(status);
        return status == ExecutionStatus.Passed ? 0 : 1;
    }
}
