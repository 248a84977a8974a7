/*
 * Turns a test case into a list of action processors that the composite base runs one at a time:
 * Setup first, then each action in order, then TearDown. The start and end of the case are
 * reported to the result writer, which is found through the parent chain.
 */
using NorbeRio.SyraDex;

internal abstract class ActionGroupProcessor : CompositeProcessor<TestActionProcessor> {
    public ActionGroupProcessor(BaseProcessor parentProcessor, bool ignoreError) : base(parentProcessor) {
        // FailFast set to true lets processing go on past a failed action, while false ends the
        // group with Failed at the first failure.
        FailFast = ignoreError;
    }

    protected void AddAction(TestAction action) => AddChild(new TestActionProcessor(this, action));
}

internal class TestCaseProcessor : ActionGroupProcessor {
    private readonly TestCase _testCase;

    public override TestCase TestCase => _testCase;

    /// <summary>
    /// Initializes a new instance of the <see cref="TestCaseProcessor"/> class.
    /// </summary>
    public TestCaseProcessor(BaseProcessor testSuite, TestCase testCase) : base(testSuite, false) {
        _testCase = testCase;
        // With FailFast false, a failing action ends the case, so any later actions and the
        // TearDown are not reached.
        if (testCase.Setup != null)
            AddAction(testCase.Setup);

        foreach (var action in testCase.Actions)
        {
            AddAction(action);
        }

        if (testCase.TearDown != null)
            AddAction(testCase.TearDown);
    }
    
    public void MarkFailed() {
        // Makes the final status Failed once the remaining actions finish, even if each of them
        // passed.
        HasFailures = true;
    }

    protected override void OnTestingStarted() {
        base.OnTestingStarted();
        Context.BeginTestCase(TestCase);
    }

    protected override void OnTestingCompleted(ExecutionStatus status) {
        // Runs first so that EndTime is set before the result below reads it.
        base.OnTestingCompleted(status);
        Context.EndTestCase(TestCase, TestRunResult.Create(status, StartTime, EndTime));
    }
}
