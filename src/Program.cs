/*
 * Runs in one of two modes. With --client, it reads debugger commands typed on standard input and
 * prints replies, errors and logged lines. Otherwise it runs one or more suites: it checks the
 * positional arguments, builds one parser for the suites, then keeps calling the processor until
 * it reports Passed or Failed. The exit code is 0 for a pass, 1 for a failure and 2 for a usage
 * error. ConsoleDebuggerClient sends the error event, LOG commands and the ABOUT reply to the
 * writer it was given.
 */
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
        // --client can appear anywhere and takes priority, so every other argument, --debug
        // included, is ignored in that mode.
        if (args.Contains("--client"))
        {
            new ConsoleDebuggerClient(Console.Out).Run(Console.In);
            return 0;
        }

        bool debug = args.Contains("--debug");
        // Only --debug is dropped, and the order is kept. For example, {out.xml, logs, a.txt,
        // --debug} gives paths[0] as the output file, paths[1] as the log folder and a.txt as the
        // only suite.
        string[] paths = args.Where(a => a != "--debug").ToArray();
        // With fewer than three paths there is no suite to run, so it exits with 2, which keeps a
        // usage error apart from a failed run's 1.
        if (paths.Length < 3)
        {
            Console.WriteLine("Usage: SyraDex OUTPUT.xml LOGFOLDER SUITE [SUITE ...] [--debug]");
            Console.WriteLine("       SyraDex --client");
            return 2;
        }

        // Registers the code-page encodings before the parser or processor is created, so those
        // encodings can be looked up by name or number.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        string[] suites = paths.Skip(2).ToArray();
        // A single suite is parsed from its own path. Several suites are joined under the output
        // file's name without its extension, so out.xml gives a suite named "out".
        TextFileInputParser parser = suites.Length == 1
            ? TextFileInputParser.Create(suites[0])
            : TextFileInputParser.Create(Path.GetFileNameWithoutExtension(paths[0]), suites);

        ExecutionStatus status;
        // Both paths are made absolute against the current directory. The using block disposes the
        // processor even if a Process call throws.
        using (KdTestProcessor processor = KdTestProcessor.Create(parser, Path.GetFullPath(paths[0]), Path.GetFullPath(paths[1]), debug))
        {
            // Each Process call advances the run by one step. InProcess loops straight on, and
            // only NeedMessagePump waits 10 ms before the next call.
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

/// <summary>
/// The debugger's client: typed commands from a reader, the run's log lines and errors to a writer.
/// </summary>
public class ConsoleDebuggerClient : DebuggerClient
{
    private readonly TextWriter output;

    /// <summary>
    /// Both handlers are attached here, so output starts as soon as the object exists. A LOG
    /// command's arguments are joined with single spaces into one line.
    /// </summary>
    public ConsoleDebuggerClient(TextWriter output)
    {
        this.output = output;
        NewErrorMessage += output.WriteLine;
        Communicator.ReceivedCommand += command =>
        {
            if (command.Command == "LOG")
                output.WriteLine(string.Join(" ", command.Args));
        };
    }

    /// <summary>
    /// Writes the assembly's name, a space and its version.
    /// </summary>
    protected override void ProcessAboutCommand()
    {
        var name = typeof(Program).Assembly.GetName();
        output.WriteLine(name.Name + " " + name.Version);
    }

    /// <summary>
    /// Reads until ReadLine returns null at the end of input, and skips any line that gives no
    /// command. An ArgumentOutOfRangeException, such as an unknown or not-yet-allowed command, is
    /// printed and the loop goes on; any other exception ends the loop and skips Disconnect.
    /// </summary>
    public void Run(TextReader input)
    {
        string line;
        while ((line = input.ReadLine()) != null)
        {
            DebuggerCommand command = DebuggerCommand.CreateFromEscapedData(line);
            if (command == null)
                continue;
            try
            {
                ProcessUserCommand(command);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                output.WriteLine(ex.Message);
            }
        }
        Disconnect();
    }
}
