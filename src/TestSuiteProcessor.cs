/*
 * Runs a test suite as a step-by-step state machine. Each call to ProcessNextAction advances
 * setup, then child suites, then test cases, then cleanup. It returns InProcess or NeedMessagePump
 * while work remains and Passed or Failed at the end. The constructor builds the processor tree
 * recursively from the parser, and each suite gets its own database that variable and keyword
 * lookups consult before the base class. The file also holds a loopback TCP debugger listener
 * stopped by an event, a per-character XOR transform, a code-defined keyword type and static
 * lookup tables.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NorbeRio.SyraDex;
class TestSuiteProcessor : BaseProcessor {
    private readonly TestCaseDatabase database;
    /// <summary>
    /// Each enumerator is kept on its current item; null means that stage has finished or never had
    /// items.
    /// </summary>
    private IEnumerator<TestCaseProcessor> testCaseEnumerator;
    private List<TestCaseProcessor> testCases;
    private IEnumerator<TestSuiteProcessor> childEnumerator;
    private List<TestSuiteProcessor> children;
    private ActionGroupProcessor setupGroup;
    private ActionGroupProcessor cleanupGroup;
    public bool IsReady;
    /// <summary>
    /// Set by a failed child, case, cleanup or teardown; it alone picks Passed or Failed at the
    /// end.
    /// </summary>
    public bool HasFailed;
    private IInputTestSuite suite;
    public IInputTestSuite Suite {
        get {
            return suite;
        }
        private set {
            suite = value;
        }
    }
    public TestSuiteProcessor(BaseProcessor parent, IInputTestSuite inputSuite, IInputTableParser tableParser) : base(parent) {
        Suite = inputSuite;
        database = tableParser.LoadSuiteData(inputSuite);
        // Only one list is built: a suite with children gets child processors, each loading its
        // own data, and otherwise it gets test case processors.
        if (Suite.HasChildren) {
            children = (from child in Suite.EnumerateChildren select new TestSuiteProcessor(this, child, tableParser)).ToList();
        } else {
            testCases = (from testCase in database.TestCases select new TestCaseProcessor(this, testCase)).ToList();
        }
        if (testCases != null && testCases.Count > 0) {
            // The enumerator is moved onto the first item so Current is valid when processing
            // starts.
            testCaseEnumerator = testCases.GetEnumerator();
            testCaseEnumerator.MoveNext();
        }
        if (children != null && children.Count > 0) {
            childEnumerator = children.GetEnumerator();
            childEnumerator.MoveNext();
        }
    }
    /// <summary>
    /// Walks from the current child onward, tearing each one down recursively, then marks every
    /// remaining case failed. Nulling the enumerators makes ProcessNextAction skip those stages
    /// afterwards.
    /// </summary>
    internal void Teardown() {
        HasFailed = true;
        while (childEnumerator != null) {
            childEnumerator.Current.Teardown();
            if (childEnumerator.MoveNext()) {
                continue;
            }
            childEnumerator = null;
        }
        while (testCaseEnumerator != null) {
            testCaseEnumerator.Current.MarkFailed();
            if (testCaseEnumerator.MoveNext()) {
                continue;
            }
            testCaseEnumerator = null;
        }
    }
    /// <summary>
    /// Passes through InProcess and NeedMessagePump. On Passed it drops the setup group and returns
    /// InProcess, so the next call moves on to the children. On Failed the subtree is torn down
    /// without running.
    /// </summary>
    public ExecutionStatus ProcessMain() {
        ExecutionStatus status = setupGroup.Process();
        if (status == ExecutionStatus.NeedMessagePump || status == ExecutionStatus.InProcess) {
            return status;
        }
        if (status != ExecutionStatus.Failed) {
            setupGroup = null;
        } else {
            Teardown();
            return ExecutionStatus.Failed;
        }
        return ExecutionStatus.InProcess;
    }
    /// <summary>
    /// Mirrors ProcessMain, but a cleanup failure only flags the suite and returns Failed directly.
    /// </summary>
    public ExecutionStatus ProcessCleanup() {
        ExecutionStatus status = cleanupGroup.Process();
        if (status == ExecutionStatus.NeedMessagePump || status == ExecutionStatus.InProcess) {
            return status;
        }
        if (status != ExecutionStatus.Failed) {
            cleanupGroup = null;
        } else {
            HasFailed = true;
            return ExecutionStatus.Failed;
        }
        return ExecutionStatus.InProcess;
    }
    /// <summary>
    /// Routes an injected action to whichever stage is active: setup first, then the current child,
    /// otherwise cleanup.
    /// </summary>
    public override void ExecuteActionNext(TestAction nextAction) {
        if (setupGroup != null) {
            setupGroup.ExecuteActionNext(nextAction);
            return;
        } else if (childEnumerator != null) {
            childEnumerator.Current.ExecuteActionNext(nextAction);
            return;
        }
        if (cleanupGroup != null) {
            cleanupGroup.ExecuteActionNext(nextAction);
        }
    }
    /// <summary>
    /// Advances at most one item per call. With two children where the first passes, MoveNext
    /// succeeds and the call returns InProcess. The next call runs the second child, and when it
    /// finishes the enumerator becomes null and control falls through to the later stages.
    /// </summary>
    protected override ExecutionStatus ProcessNextAction() {
        if (setupGroup != null) return ProcessMain();
        if (childEnumerator != null) {
            while (true) {
                ExecutionStatus childStatus = childEnumerator.Current.Process();
                if (childStatus == ExecutionStatus.NeedMessagePump || childStatus == ExecutionStatus.InProcess) {
                    return childStatus;
                } else if (childStatus == ExecutionStatus.Failed) {
                    HasFailed = true;
                }
                if (!childEnumerator.MoveNext()) {
                    childEnumerator = null;
                    break;
                }
                return ExecutionStatus.InProcess;
            }
        }
        if (testCaseEnumerator != null)
            while (true) {
                ExecutionStatus caseStatus = testCaseEnumerator.Current.Process();
                if (caseStatus == ExecutionStatus.NeedMessagePump || caseStatus == ExecutionStatus.InProcess) {
                    return caseStatus;
                } else if (caseStatus == ExecutionStatus.Failed) {
                    HasFailed = true;
                }
                if (!testCaseEnumerator.MoveNext()) {
                    testCaseEnumerator = null;
                    break;
                }
                return ExecutionStatus.InProcess;
            }
        if (cleanupGroup != null)
            return ProcessCleanup();
        // Reached only once every stage is exhausted.
        return HasFailed == false ? ExecutionStatus.Passed : ExecutionStatus.Failed;
    }
    public override void SetVariable(string name, string value) {
        // Writes only to this suite's own variables, so the value is visible here and to lookups
        // that reach this suite.
        database.Variables[name] = value;
    }
    protected override bool TryGetVariable(string name, out string value) {
        // Local values shadow anything found by the base lookup.
        if (database.Variables.TryGetValue(name, out value)) {
            return true;
        }
        return base.TryGetVariable(name, out value);
    }
    internal override KeywordDefinition FindKeyword(string name) {
        // Keywords in the suite's own table take precedence over those found by the base class.
        KeywordDefinition keyword = database.Keywords.FindKeyword(name);
        if (keyword != null) {
            return keyword;
        }
        return base.FindKeyword(name);
    }
    protected override void OnTestingStarted() {
        base.OnTestingStarted();
        Context.SuiteStarted(Suite);
    }
    protected override void OnTestingCompleted(ExecutionStatus status) {
        base.OnTestingCompleted(status);
        // Calls the base handling first, then reports the result built from the status and the
        // base's StartTime and EndTime.
        Context.SuiteCompleted(Suite, TestRunResult.Create(status, StartTime, EndTime));
    }
}
/// <summary>
/// Exposes creation only through Create, since the constructor is protected.
/// </summary>
class CodeKeyword : KeywordDefinition {
    public List<TestAction> actions;
    protected CodeKeyword(string name) : base(name) { }
    public static CodeKeyword Create(string name) {
        return new CodeKeyword(name);
    }
    public override TestFunctionReturnValues Call(ActionCall callParams) {
        return null;
    }
}
class DebuggerServer {
    public const int DefaultPort = 9152;
    private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
    private DebuggerCommunicator communicator;
    public DebuggerCommunicator Communicator {
        get {
            return communicator;
        }
        private set {
            communicator = value;
        }
    }
    public DebuggerServer() {
        Communicator = new DebuggerCommunicator(stopEvent);
    }
    public void Listen() {
        // Resetting first keeps an earlier Signal from ending this loop immediately.
        stopEvent.Reset();
        // Binds to loopback only, so it accepts connections from the local machine alone.
        TcpListener listener = new TcpListener(IPAddress.Loopback, DefaultPort);
        listener.Start();
        // Polls the stop event every 500 ms instead of blocking on Accept, so a stop request is
        // noticed between polls.
        while (stopEvent.WaitOne(500) == false) {
            if (listener.Pending()) {
                TcpClient client = listener.AcceptTcpClient();
                // Runs on the listening thread, so the stop event is checked again only after
                // ProcessClient returns.
                Communicator.ProcessClient(client);
            }
        }
        listener.Stop();
    }
    public void SendMessage(string message) {
        if (Communicator == null) {
            return;
        }
        Communicator.SendMessage(message);
    }
    public void Signal() {
        stopEvent.Set();
        // Waits longer than one 500 ms poll so a running Listen loop has a chance to see the event
        // before Signal returns.
        Thread.Sleep(1000);
    }
}
sealed class XorCipher {
    /// <summary>
    /// XORs every character with the key, so applying the same key twice restores the text. For
    /// example, 'A' (65) with key 1 gives '@' (64) and then 'A' again.
    /// </summary>
    public static string XorTransform(string text, int key) {
        int index = text.Length;
        char[] chars = text.ToCharArray();
        // Pre-decrementing visits indices Length-1 down to 0, and an empty string returns
        // unchanged.
        while (--index >= 0) {
            chars[index] = (char)(chars[index] ^ key);
        }
        return new string(chars);
    }
}
class SharedTables {
    internal static Dictionary<string, int> NameIndex;
    internal static Dictionary<string, int> CodeIndex;
}
