/*
 * Drives a debug-mode processor by hand, calling Process() the way Main does, while a
 * ConsoleDebuggerClient sends commands to it. The run and the client move on separately, so each
 * step is confirmed by polling with WaitFor. The client's output goes into a synchronized
 * StringWriter that the test reads while handlers may be writing to it. A raw TcpListener stands
 * in for the server to test the client's connection on its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NorbeRio.SyraDex;
using Xunit;

namespace SyraDex.Tests
{
    /// <summary>
    /// Debug sessions on port 9152: this test acts as the host, calling Process() as the start does.
    /// </summary>
    public class DebuggerTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own temporary folder
        /// and its own output buffer.
        /// </summary>
        readonly SuiteRun run = new SuiteRun();
        readonly StringWriter output = new StringWriter();
        readonly ConsoleDebuggerClient client;

        public DebuggerTests()
        {
            // Repeats Main's setup, because these tests create processors directly instead of
            // going through Main.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            client = new ConsoleDebuggerClient(TextWriter.Synchronized(output));
        }

        /// <summary>
        /// Returns a processor that is paused, with the client connected. The caller owns it and
        /// must dispose it. The first Process call must return NeedMessagePump, which is when the
        /// debug run is waiting.
        /// </summary>
        KdTestProcessor StartPaused()
        {
            // Both rows check paths that do not exist, so the run passes once it is allowed to
            // continue.
            string suite = run.Write("suite.txt",
                "| *** Test Cases *** |\n" +
                $"| Check | CheckIfFileDirNotExists | {run.Folder}/none | first |\n" +
                $"|  | CheckIfFileDirNotExists | {run.Folder}/other | second |\n");
            KdTestProcessor processor = KdTestProcessor.Create(TextFileInputParser.Create(suite),
                Path.Combine(run.Folder, "out.xml"), Path.Combine(run.Folder, "logs"), true);
            Assert.Equal(ExecutionStatus.NeedMessagePump, processor.Process());
            Type("CONNECT");
            WaitFor(() => client.Communicator.ConnectionState == DebuggerCommunicator.ConnectionStates.Connected);
            return processor;
        }

        /// <summary>
        /// Goes straight to ProcessUserCommand without Run's catch, so an
        /// ArgumentOutOfRangeException fails the test.
        /// </summary>
        void Type(string line) => client.ProcessUserCommand(DebuggerCommand.CreateFromEscapedData(line));

        /// <summary>
        /// Polls every 20 ms and fails the test with "timed out" once 20 seconds have passed.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void PausedRunContinuesOnCommandAndSendsItsLog()
        {
            using (KdTestProcessor processor = StartPaused())
            {
                // While still paused, Process keeps asking for the message pump instead of running
                // an action.
                Assert.Equal(ExecutionStatus.NeedMessagePump, processor.Process());
                Type("CONTINUE");
                WaitFor(() => !processor.PauseProcessing);

                ExecutionStatus status;
                // Spins until Process leaves InProcess, which is the only status the run should
                // report until it ends.
                while ((status = processor.Process()) == ExecutionStatus.InProcess) { }
                Assert.Equal(ExecutionStatus.Passed, status);
            }
            // The log line can reach the client after the processor is disposed, so the test waits
            // for it before disconnecting.
            WaitFor(() => output.ToString().Contains("- CheckIfFileDirNotExists"));
            client.Disconnect();
        }

        [Fact]
        public void AnotherClientTakesOverWhenTheFirstLeaves()
        {
            using (KdTestProcessor processor = StartPaused())
            {
                // The first client leaves while the run is still paused. The run must then accept
                // a new connection and a CONTINUE from the second client.
                client.Disconnect();
                var second = new ConsoleDebuggerClient(TextWriter.Synchronized(output));
                second.ProcessUserCommand(DebuggerCommand.CreateFromEscapedData("CONNECT"));
                WaitFor(() => second.Communicator.ConnectionState == DebuggerCommunicator.ConnectionStates.Connected);
                second.ProcessUserCommand(DebuggerCommand.CreateFromEscapedData("CONTINUE"));
                WaitFor(() => !processor.PauseProcessing);

                ExecutionStatus status;
                while ((status = processor.Process()) == ExecutionStatus.InProcess) { }
                Assert.Equal(ExecutionStatus.Passed, status);
                second.Disconnect();
            }
        }

        [Fact]
        public void ClientReadsEveryLineOfAPacketSeesTheCloseAndReportsARefusal()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Type($"CONNECT 127.0.0.1:{port}");
            using (TcpClient server = listener.AcceptTcpClient())
            {
                // Both LOG lines arrive in one write, so the client must split a single packet
                // into lines and print both.
                server.GetStream().Write(Encoding.UTF8.GetBytes("LOG first\nLOG second\n"));
                WaitFor(() => output.ToString().Contains("second"));
            }
            // Disposing the server side closes the socket, and the client must notice this and
            // drop back to NotConnected.
            WaitFor(() => client.Communicator.ConnectionState == DebuggerCommunicator.ConnectionStates.NotConnected);
            listener.Stop();

            // With the listener stopped, the same port refuses the connection, and the error event
            // writes a message containing "refused".
            Type($"CONNECT 127.0.0.1:{port}");
            WaitFor(() => output.ToString().Contains("refused"));
            Assert.Equal(DebuggerCommunicator.ConnectionStates.NotConnected, client.Communicator.ConnectionState);
        }

        [Fact]
        public void ClientAnswersAboutAndRefusesCommandsBeforeItConnects()
        {
            // The empty line gives no command and is skipped. CONTINUE sent before any CONNECT
            // throws an ArgumentOutOfRangeException, and Run prints its message.
            client.Run(new StringReader("ABOUT\n\nCONTINUE\n"));

            Assert.Contains("SyraDex ", output.ToString());
            Assert.Contains("Unknown command (Parameter 'CONTINUE')", output.ToString());
        }

        [Fact]
        public void EndOfTheStreamIsNoCommand()
        {
            // A null line, which is what ReadLine returns at the end of input, gives a null
            // command. Run's loop relies on this.
            Assert.Null(DebuggerCommand.CreateFromEscapedData(null));
        }

        [Fact]
        public void StopBetweenTwoActionsFailsTheRunAndDisposesCleanly()
        {
            KdTestProcessor processor = StartPaused();
            Type("CONTINUE");
            WaitFor(() => !processor.PauseProcessing);
            // After CONTINUE, one call runs a single step and the run is still in progress, so
            // STOP arrives between the two actions.
            Assert.Equal(ExecutionStatus.InProcess, processor.Process());

            Type("STOP");
            WaitFor(() => processor.CompletedAllTests);
            // STOP marks every test complete, and the next Process call reports Failed. Dispose is
            // called directly here instead of through a using block.
            Assert.Equal(ExecutionStatus.Failed, processor.Process());
            processor.Dispose();
            client.Disconnect();
        }
    }
}
