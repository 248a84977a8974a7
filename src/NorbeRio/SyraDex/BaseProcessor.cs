using System;
using System.IO;

namespace NorbeRio.SyraDex
{
    /// <summary>
    /// Provide a default implementation of the <code>ITestProcessor</code> interface.
    /// </summary>
    public abstract class BaseProcessor : ITestProcessor
    {
        // The flag to indicate whether the processing has started.
        private bool _started;

        // Parent processor.
        BaseProcessor _parent;

        public BaseProcessor Parent {
            get { return _parent; }
            private set { _parent = value; }
        }

        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }

        public virtual TestCase TestCase => Parent.TestCase;

        /// <summary>
        /// Process the next step.
        /// </summary>
        public ExecutionStatus Process() {
            if (!_started) {
                OnTestingStarted();
                _started = true;
            }

            ExecutionStatus status = ProcessNextAction();
            switch (status) {
                // No more running action. progress stops.
                case ExecutionStatus.Passed:
                case ExecutionStatus.Failed:
                    OnTestingCompleted(status);
                    break;
            }
            return status;
        }

        protected virtual void OnTestingStarted() => StartTime = DateTime.Now;

        protected virtual void OnTestingCompleted(ExecutionStatus status) => EndTime = DateTime.Now;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseProcessor"/> class.
        /// </summary>
        /// <param name="parentProcessor">The parent processor.</param>
        public BaseProcessor(BaseProcessor parentProcessor) {
            Parent = parentProcessor;
        }

        /// <summary>
        /// Process next action.
        /// </summary>
        /// <returns></returns>
        protected abstract ExecutionStatus ProcessNextAction();

        /// <summary>
        /// Execute an action at once.
        /// </summary>
        public abstract void ExecuteActionNext(TestAction nextAction);
        
        /// <summary>
        /// Gets the specified keyword's definition.
        /// </summary>
        /// <param name="keywordName">Name of the keyword.</param>
        /// <returns></returns>
        internal virtual KeywordDefinition FindKeyword(string keywordName) {
            return Parent?.FindKeyword(keywordName);
        }

        internal virtual XmlResultWriter Context => Parent?.Context;

        public void ThrowError(string error) {
            throw new TestException("Error: " + error);
        }

        /// <summary>
        /// Tries to gets the value of a test variable.
        /// </summary>
        /// <param name="name">The name of the test variable..</param>
        /// <param name="value">The value of test variable.</param>
        /// <returns>A boolean value indicates whether the variable exist.</returns>
        protected virtual bool TryGetVariable(string name, out string value) {
            if (Parent != null) {
                return Parent.TryGetVariable(name, out value);
            }
            if (string.Compare(name, "TestCaseFolder", true) == 0) {
                value = Path.GetDirectoryName(Context.filePath) + Path.DirectorySeparatorChar;
                return true;
            }
            if (string.Compare(name, "ITESTName", true) == 0) {
                value = "Coin";
                return true;
            }
            if (string.Compare(name, "ProjectName", true) == 0) {
                value = "BaseProject";
                return true;
            }
            if (string.Compare(name, "TestPlatform", true) == 0) {
                value = string.Empty;
                return true;
            }
            if (string.Compare(name, "MinusInt", true) == 0) {
                value = "-99999999";
                return true;
            }

            value = null;
            return false;
        }

        public virtual void SetVariable(string name, string value) {
            if (Parent != null) {
                Parent.SetVariable(name, value);
            } else {
                throw new TestException($"Variable {name} is not defined.");
            }
        }
    }
}
