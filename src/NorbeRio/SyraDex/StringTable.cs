namespace NorbeRio.SyraDex
{
    /// <summary>
    /// Texts that the test processor writes to the diagnostic log.
    /// </summary>
    internal static class StringTable
    {
        public const string ReceivedCommand = "Received command: ";
        public const string Unknown_error_ = "Unknown error.";
        public const string Internal_processing_error = "Internal processing error";
        public const string TestsCompletedSuccessfully = "Tests completed successfully";
    }
}
