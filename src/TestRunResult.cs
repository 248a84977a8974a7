/*
 * Holds a run's outcome as an immutable pass flag plus its start and end times, and is built only
 * through Create.
 */
using System;
using NorbeRio.SyraDex;

internal class TestRunResult
{
    public readonly bool Passed;
    public readonly DateTime StartTime;
    public readonly DateTime EndTime;

    private TestRunResult(bool passed, DateTime startTime, DateTime endTime)
    {
        Passed = passed;
        StartTime = startTime;
        EndTime = endTime;
    }

    public static TestRunResult Create(ExecutionStatus status, DateTime startTime, DateTime endTime)
    {
        // Any status except Passed, NeedMessagePump included, gives Passed false.
        return new TestRunResult(status == ExecutionStatus.Passed, startTime, endTime);
    }
}
