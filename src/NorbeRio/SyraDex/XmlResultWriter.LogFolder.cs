using System.IO;

namespace NorbeRio.SyraDex
{
  internal partial class XmlResultWriter
  {
    /// <summary>
    /// Makes sure the log folder exists and removes a leftover file named cleanupName from it.
    /// </summary>
    private void PrepareLogFolder(string outputLogFilePath, string cleanupName)
    {
      Directory.CreateDirectory(outputLogFilePath);
      string leftover = Path.Combine(outputLogFilePath, cleanupName);
      if (File.Exists(leftover))
        File.Delete(leftover);
    }
  }
}
