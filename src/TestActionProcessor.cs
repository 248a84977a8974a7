/*
 * Runs a single keyword step. When testing starts it records the action, looks up the keyword,
 * binds the step's arguments and, for a CodeKeyword, creates a SuiteActionLoader that then
 * receives both nested actions and the processing calls. Otherwise ProcessNextAction calls the
 * keyword directly and turns its result into a status. Bound named arguments are checked before
 * the base variable lookup, and ResolveVariables expands <name> references through that lookup.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NorbeRio.SyraDex;

internal class TestActionProcessor : BaseProcessor
{
    TestAction m_KeywordAction;
    KeywordDefinition m_Keyword;
    ProcessedArgs m_ProcessedArgs;
    /// <summary>
    /// Continuation value from the previous keyword call, passed into the next ActionCall; it
    /// becomes null whenever a call returns no result.
    /// </summary>
    object m_ActionReturnValue;

    int m_KeywordWaitStart;

    public TestActionProcessor(BaseProcessor parent, TestAction action)
        : base(parent)
    {
        m_KeywordAction = action;
        m_WatchedAction = null;
        m_KeywordWaitStart = Environment.TickCount;
    }

    protected override void OnTestingStarted()
    {
        base.OnTestingStarted();

        Context.WriteAction(m_KeywordAction);

        m_Keyword = FindKeyword(m_KeywordAction.Name);

        if (m_Keyword == null)
        {
            throw new TestException(String.Format("Keyword '{0}' not found in active libraries", m_KeywordAction.Name));
        }

        m_ProcessedArgs = BindArguments(m_KeywordAction.Arguments, m_Keyword);

        // Only CodeKeyword steps get a loader; its last argument is true for teardown steps.
        if (m_Keyword is CodeKeyword)
        {
            m_SuiteKeywordProcessor = new SuiteActionLoader(this, (CodeKeyword)m_Keyword, m_KeywordAction.ActionType == TestAction.ActionTypes.Teardown);
        }
    }

    protected override void OnTestingCompleted(ExecutionStatus status)
    {
        base.OnTestingCompleted(status);
        Context.EndAction(m_KeywordAction, TestRunResult.Create(status, StartTime, EndTime));
    }

    SuiteActionLoader m_SuiteKeywordProcessor;

    /// <summary>
    /// Bound named arguments shadow variables of the same name from the base lookup; until
    /// OnTestingStarted binds them, only the base lookup is used.
    /// </summary>
    protected override bool TryGetVariable(string name, out string value)
    {
        if (m_ProcessedArgs != null)
        {
            if (m_ProcessedArgs.TryGetNamedArg(name, out value) == true)
            {
                return true;
            }
        }

        return base.TryGetVariable(name, out value);
    }

    /// <summary>
    /// Binds positionally up to the smaller of the given and declared counts, except that an
    /// argument shaped like name=value binds by that name, after which a positional argument raises
    /// an error. Extras go to VariableArgs only when the keyword declares a variable argument, then
    /// declared defaults fill names still unset. Example: declared a and b=2 plus a variable
    /// argument, given ["x", "b=&lt;v&gt;", "y"]: the loop runs to min(3,2)=2, binding a="x" and b
    /// to the resolved &lt;v&gt;, and VariableArgs gets ["y"].
    /// </summary>
    internal ProcessedArgs BindArguments(TestActionArgs argsToProcess, KeywordDefinition scriptKeywordDef)
    {
        ProcessedArgs processedArgs = new ProcessedArgs();
        bool namedArgumentSeen = false;

        int varArgStartIndex = Math.Min(argsToProcess.Count, scriptKeywordDef.NamedArguments.Count);

        for (int i = 0; i < varArgStartIndex; ++i)
        {
            // The name must start with a letter; spaces may precede '=', and everything after '='
            // is the value, so "count = 5" binds count to " 5".
            Match m = Regex.Match(argsToProcess[i], @"^(?<varName>[A-Za-z]+[A-Za-z_0-9]*)\s*=(?<argValue>.*)");
            if (m != null && m.Success == true)
            {
                namedArgumentSeen = true;
                processedArgs[m.Groups["varName"].Value] = ResolveVariables(m.Groups["argValue"].Value);
            }
            else
            {
                if (namedArgumentSeen == true)
                {
                    ThrowError("Specified argument is not an Argument Assignment");
                }

                processedArgs[scriptKeywordDef.NamedArguments[i].Name] = ResolveVariables(argsToProcess[i]);
            }
        }
        if (scriptKeywordDef.VariableArgument != null)
        {
            for (int i = varArgStartIndex; i < argsToProcess.Count; ++i)
            {
                processedArgs.VariableArgs.Add(ResolveVariables(argsToProcess[i]));
            }
        }

        // Only declared arguments with a non-null default are filled; one without a default stays
        // unbound when not given.
        foreach (var arg in scriptKeywordDef.NamedArguments)
        {
            if (arg.DefaultValue != null)
            {
                if (processedArgs.ContainsNamedArg(arg.Name) == false)
                {
                    processedArgs[arg.Name] = arg.DefaultValue;
                }
            }
        }

        return processedArgs;
    }

    public override void ExecuteActionNext(TestAction nextAction)
    {
        if (m_SuiteKeywordProcessor != null)
        {
            m_SuiteKeywordProcessor.ExecuteActionNext(nextAction);
        }
        else
        {
            Parent.ExecuteActionNext(nextAction);
        }
    }

    ActionIdentity m_WatchedAction;

    /// <summary>
    /// Watchdog: a step whose identity differs from the watched one restarts the clock, while the
    /// same step still being processed more than 60000 ms after the clock started fails without
    /// calling the keyword.
    /// </summary>
    protected override ExecutionStatus ProcessNextAction()
    {
        if (m_WatchedAction == null || m_WatchedAction.Matches(m_KeywordAction) == false)
        {
            m_WatchedAction = new ActionIdentity(m_KeywordAction);
            m_KeywordWaitStart = Environment.TickCount;
        }
        else
        {
            int elapsed = Environment.TickCount - m_KeywordWaitStart;
            if (elapsed > (1 * 60 * 1000))
            {
                return ExecutionStatus.Failed;
            }
        }

        if (m_SuiteKeywordProcessor != null)
        {
            return m_SuiteKeywordProcessor.Process();
        }

        if (String.IsNullOrEmpty(m_KeywordAction.SourceInfo) == false)
        {
            Context.LogMessage(String.Format("- {0} {1} {2}: Running Keyword...", m_KeywordAction.SourceInfo, m_KeywordAction.Name, m_KeywordAction.Arguments, m_ProcessedArgs));
        }
        else
        {
            Context.LogMessage(String.Format("- {0} {1}: Running Keyword...", m_KeywordAction.Name, m_KeywordAction.Arguments, m_ProcessedArgs));
        }

        TestFunctionReturnValues scriptReturn = null;
        try
        {
            ActionCall call = ActionCall.Create(this, m_KeywordAction, m_Keyword, m_ProcessedArgs, m_ActionReturnValue);
            scriptReturn = m_Keyword.Call(call);
        }
        catch (TestException ex)
        {
            Context.WriteOutput(ex.Message);
            return ExecutionStatus.Failed;
        }
        catch (Exception ex)
        {
            Context.WriteOutput(ex.Message);
            return ExecutionStatus.Failed;
        }

        m_ActionReturnValue = (scriptReturn != null) ? scriptReturn.ContinuationValue : null;

        if (scriptReturn == null)
        {
            return ExecutionStatus.Passed;
        }

        if (scriptReturn.SuspendActionProcessing == true)
        {
            return ExecutionStatus.NeedMessagePump;
        }

        StringBuilder message = new StringBuilder("\r\n\t\tTest Step Action returned: ");

        // Only the first returned value is stored, in the parent's variables, and only when the
        // step names a return variable and something was returned.
        if (String.IsNullOrEmpty(m_KeywordAction.ReturnVariableName) == false)
        {
            if (scriptReturn.Count > 0)
            {
                Parent.SetVariable(m_KeywordAction.ReturnVariableName, scriptReturn[0]);
            }
        }

        // Each value is appended in single quotes with no separator, so values a and b log as
        // 'a''b'.
        for (int i = 0; i < scriptReturn.Count; ++i)
        {
            message.AppendFormat("'{0}'", scriptReturn[i]);
        }

        Context.LogMessage(message.ToString());

        return ExecutionStatus.Passed;
    }

    /// <summary>
    /// Replaces each &lt;name&gt; in a single pass, so text inside substituted values is not
    /// expanded again; "&lt;Host Name&gt;:80" looks up "hostname".
    /// </summary>
    public string ResolveVariables(string toEvaluate)
    {
        return Regex.Replace(toEvaluate, @"<(?<varName>[^>]+)>", new MatchEvaluator(EvaluateVariable));
    }

    protected string EvaluateVariable(Match m)
    {
        string variableName = TestCaseVariable.CleanVariableName(m.Groups["varName"].Value);
        string value;
        if (TryGetVariable(variableName, out value))
        {
            return value;
        }

        // An undefined reference raises an error through ThrowError, naming the reference as
        // written.
        ThrowError(String.Format("<{0}> was not defined in the current context", m.Groups["varName"]));
        return "";
    }

    /// <summary>
    /// Snapshot of an action's source info, name and argument display text, compared by exact
    /// string equality, used by the watchdog to tell whether the same step is still being
    /// processed.
    /// </summary>
    private class ActionIdentity
    {
        public string SourceInfo { get; private set; }
        public string ActionName { get; private set; }
        public string ArgumentsText { get; private set; }

        public ActionIdentity(TestAction action)
        {
            SourceInfo = action.SourceInfo;
            ActionName = action.Name;
            ArgumentsText = action.Arguments.ToDisplayList();
        }

        public bool Matches(TestAction action)
        {
            if (action == null)
            {
                return false;
            }
            if (String.Equals(SourceInfo, action.SourceInfo) == false || String.Equals(ActionName, action.Name) == false)
            {
                return false;
            }
            return String.Equals(ArgumentsText, action.Arguments.ToDisplayList());
        }
    }
}
