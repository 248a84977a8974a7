/*
 * A processor that owns a test case and accepts injected actions.
 */
namespace NorbeRio.SyraDex {
    public interface ITestProcessor {
        TestCase TestCase { get; }
        void ExecuteActionNext(TestAction nextAction);
    }
}
