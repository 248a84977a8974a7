/*
 * Lifecycle states a processing step reports back to its caller.
 */
namespace NorbeRio.SyraDex {
    public enum ExecutionStatus {
        InProcess, 
        NeedMessagePump, 
        Passed, 
        Failed
    }
}
