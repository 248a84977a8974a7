using System.Collections.Generic;
using System.Linq;
using NorbeRio.SyraDex;

internal abstract class CompositeProcessor<TChild> : BaseProcessor where TChild : BaseProcessor
{
    // Error handling strategy.
    public bool FailFast;

    // The flag to indicate whether the processor is broken due to an error.
    protected bool HasFailures;

    // Child processors.
    private List<TChild> _children = new List<TChild>();

    private IEnumerator<TChild> _childEnumerator;

    // Next actions.
    private Stack<TestActionProcessor> _nextActions = new Stack<TestActionProcessor>();

    public CompositeProcessor(BaseProcessor processor) : base(processor) {
    }

    protected override void OnTestingStarted() {
        base.OnTestingStarted();
        if (_children.Count > 0) {
            _childEnumerator = _children.GetEnumerator();
            _childEnumerator.MoveNext();
        }
    }

    protected override void OnTestingCompleted(ExecutionStatus status) {
        base.OnTestingCompleted(status);
        _children = null;
        _childEnumerator = null;
    }

    /// <summary>
    /// Execute an action at once.
    /// </summary>
    public override void ExecuteActionNext(TestAction nextAction) {
        _nextActions.Push(new TestActionProcessor(this, nextAction));
    }

    /// <summary>
    /// Add a child processor at the end of the collection.
    /// </summary>
    public void AddChild(TChild childProcessor) => _children.Add(childProcessor);

    /// <summary>
    /// Add a range of child processors at the end of the collection.
    /// </summary>
    public void AddChildren(IEnumerable<TChild> childProcessors) => _children.AddRange(childProcessors);

    /// <summary>
    /// Process the next pending action or child processor.
    /// </summary>
    protected override ExecutionStatus ProcessNextAction() {
        ExecutionStatus status;
        if (_childEnumerator == null) {
            return ExecutionStatus.Passed;
        }

        if (_nextActions.Count > 0) {
            TestActionProcessor nextAction = _nextActions.Pop();
            status = nextAction.Process();
            switch (status) {
                case ExecutionStatus.InProcess:
                case ExecutionStatus.NeedMessagePump:
                    _nextActions.Push(nextAction);
                    return status;
            }
        } else {
            TChild childProcessor = _childEnumerator.Current;
            status = childProcessor.Process();
            switch (status) {
                case ExecutionStatus.InProcess:
                case ExecutionStatus.NeedMessagePump:
                    return status;
            }
        }

        if (status == ExecutionStatus.Failed) {
            HasFailures = true;
        }

        // Error handling checking.
        if (status == ExecutionStatus.Failed && !FailFast) {
            return ExecutionStatus.Failed;
        }

        if (_nextActions.Any() || _childEnumerator.MoveNext()) {
            return ExecutionStatus.InProcess;
        }

        return HasFailures ? ExecutionStatus.Failed : ExecutionStatus.Passed;
    }
}
