/*
 * Runs a keyword-driven test suite one step at a time. The suite processor is built lazily from
 * the input parser's startup suite, and each ProcessNextAction call either steps it or, while
 * paused, returns NeedMessagePump. Keywords from the built-in libraries, and any added later, are
 * indexed by lowercase name, with lookups falling back to the base class. With debugging on, a
 * DebuggerServer listens on a thread-pool thread from test start, and its commands set the pause
 * and completion flags. Output goes to an XmlResultWriter, which Dispose releases before
 * signalling the debugger.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

namespace NorbeRio.SyraDex
{
    /// <summary>
    /// Provides tools for automated test processing.
    /// </summary>
    public class KdTestProcessor : BaseProcessor, IDisposable
    {
        private IInputTableParser _inputParser;
        private XmlResultWriter _messages;
        /// <summary>
        /// Read on every step and written by debugger commands, so it is volatile and the step loop
        /// sees changes made on other threads.
        /// </summary>
        public volatile bool PauseProcessing = false;
        private DebuggerServer _debuggingSupport;
        private TestSuiteProcessor _process;
        /// <summary>
        /// Once true, each later step returns Failed instead of advancing the suite.
        /// </summary>
        public bool CompletedAllTests = false;

        internal override XmlResultWriter Context
        {
            get { return _messages; }
        }

        private List<IKeywordLibrary> _libraries = new List<IKeywordLibrary>();
        /// <summary>
        /// Keyed by lowercased name, so a later library's keyword replaces an earlier one of the
        /// same name.
        /// </summary>
        private Dictionary<string, KeywordDefinition> _keywords = new Dictionary<string, KeywordDefinition>();

        private KdTestProcessor(IInputTableParser inputParser, string outputFileName, string diagnosticFolder,
                    bool enableDebugging): base(null)
        {
            this._inputParser = inputParser;
            // Registration order decides duplicates: StringFunctionLibrary's keywords win over the
            // two libraries added before it.
            AddKeywordLibrary(new TestActionHandlers());
            AddKeywordLibrary(new FileOperationTests());
            AddKeywordLibrary(new StringFunctionLibrary());
            if (enableDebugging)
            {
                _debuggingSupport = new DebuggerServer();
                _debuggingSupport.Communicator.ReceivedCommand += ReceivedCommand;
            }
            // Built after the debugger so it gets the server, or null when debugging is off.
            _messages = new XmlResultWriter(outputFileName, diagnosticFolder, _debuggingSupport);
            // With debugging on, the run starts paused and nothing executes until a continue
            // command arrives.
            PauseProcessing = enableDebugging;
        }

        private void ReceivedCommand(DebuggerCommand command)
        {
            switch (command.Command)
            {
                case DebuggerCommand.CommandContinue:
                    PauseProcessing = false;
                    break;
                case DebuggerCommand.CommandPause:
                    PauseProcessing = true;
                    break;
                case DebuggerCommand.CommandAllTestsCompleted:
                    CompletedAllTests = true;
                    // Clearing the pause lets the next step run, see CompletedAllTests and return
                    // instead of waiting at NeedMessagePump.
                    PauseProcessing = false;
                    break;
                default:
                    Context.LogMessage(StringTable.ReceivedCommand + command.Command);
                    break;
            }
        }

        public void Dispose()
        {
            if (Context != null)
            {
                Context.Dispose();
                // Nulling the writer means a second Dispose skips it, though Signal is still
                // called each time.
                _messages = null;
            }
            if (_debuggingSupport != null)
            {
                _debuggingSupport.Signal();
            }
        }

        /// <summary>
        /// Use this to create the EVLADOR processor.
        /// </summary>
        static public KdTestProcessor Create(IInputTableParser inputParser,
                        string outputFileName, string diagnosticFolder, bool enableDebugging)
        {
            if (inputParser == null)
            {
                // A null parser gives a null processor rather than an exception, so callers must
                // check the result.
                return null;
            }
            return new KdTestProcessor(inputParser, outputFileName, diagnosticFolder, enableDebugging);
        }

        protected override ExecutionStatus ProcessNextAction()
        {
            try
            {
                // Checked before lazy creation, so the suite processor is only built on the first
                // unpaused step.
                if (PauseProcessing)
                    return ExecutionStatus.NeedMessagePump;

                if (_process == null)
                {
                    _process = new TestSuiteProcessor(this, _inputParser.GetStartupSuite(), _inputParser);
                }
                if (CompletedAllTests)
                {
                    return ExecutionStatus.Failed;
                }
                else
                {
                    return _process.Process();
                }
            }
            catch (TestException evladorEx)
            {
                // Any exception ends the step as Failed with only its message written, so it never
                // leaves this method.
                Context.WriteOutput(evladorEx.Message);
                return ExecutionStatus.Failed;
            }
            catch(Exception ex)
            {
                Context.WriteOutput(ex.Message);
                return ExecutionStatus.Failed;
            }
            catch
            {
                // Covers thrown objects that don't derive from Exception and so carry no message.
                Context.WriteOutput(StringTable.Unknown_error_);
                return ExecutionStatus.Failed;
            }
        }

        public override void ExecuteActionNext(TestAction nextAction)
        {
            throw new InvalidOperationException();
        }

        protected override void OnTestingStarted()
        {
            base.OnTestingStarted();
            if (_debuggingSupport != null)
            {
                // Listening on a pool thread keeps the step loop from blocking on the debugger
                // connection.
                ThreadPool.QueueUserWorkItem(new WaitCallback(DebuggingThreadMain));
            }
            Context.WriteRunStart();
        }

        protected override void OnTestingCompleted(ExecutionStatus status)
        {
            base.OnTestingCompleted(status);
            Context.WriteRunEnd();
            CompletedAllTests = true;
            // Statuses other than Failed and Passed log no summary message.
            if (status == ExecutionStatus.Failed)
            {
                Context.LogMessage(StringTable.Internal_processing_error);
            }
            else if (status == ExecutionStatus.Passed)
            {
                Context.LogMessage(StringTable.TestsCompletedSuccessfully);
            }
        }

        /// <summary>
        /// Searches the known library actuators for a keyword of the given name.
        /// </summary>
        /// <param name="name">Keyword to find, not case-sensitive.</param>
        /// <returns>null if the named keyword is not found</returns>
        internal KeywordDefinition LookupKeyword(string name)
        {
            KeywordDefinition keyword;
            // Both sides use ToLower, so "Open File" and "OPEN FILE" resolve to the same entry; a
            // null name throws.
            if( _keywords.TryGetValue(name.ToLower(), out keyword))
            {
                return keyword;
            }
            return null;
        }

        public void AddKeywordLibrary(IKeywordLibrary library)
        {
            _libraries.Add(library);
            // The foreach casts each entry, so a keyword that isn't a CodeDefinedKeywordDefinition
            // throws InvalidCastException.
            foreach (CodeDefinedKeywordDefinition keyword in library.Keywords)
            {
                // The indexer overwrites duplicates where Add would throw.
                _keywords[keyword.Name.ToLower()] = keyword;
            }
        }

        internal override KeywordDefinition FindKeyword(string name)
        {
            KeywordDefinition keyword = LookupKeyword(name);
            if (keyword != null)
            {
                return keyword;
            }
            return base.FindKeyword(name);
        }

        private void DebuggingThreadMain(object state)
        {
            _debuggingSupport.Listen();
        }
    }
}
