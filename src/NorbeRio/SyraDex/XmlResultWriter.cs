/*
 * Streams a test run's results to a file as indented UTF-8 XML, flushing after every element so
 * the file shows progress while the run goes on, and sends log messages to a log4net rolling file
 * and, when one is given, to a debugger server. Callers open nested elements in order (run, suite,
 * test case, action) and close each one with a status child followed by its end tag. Test cases
 * and actions are also pushed on stacks, so Dispose can close any that are still open.
 * ValidateOutput rereads the written file against a schema held in resources and gathers problems
 * through OnValidationEvent.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using NorbeRio.SyraDex.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace NorbeRio.SyraDex
{
  internal partial class XmlResultWriter : IDisposable
  {
    private XmlTextWriter writer;
    internal readonly string filePath;
    private DebuggerServer debuggerServer;
    private ILog log;
    private List<string> validationErrors;
    /// <summary>
    /// Push happens in WriteAction and BeginTestCase and Pop in EndAction and EndTestCase, so each
    /// count equals the number of unclosed elements of that kind.
    /// </summary>
    private Stack<TestAction> actionStack = new Stack<TestAction>();
    private Stack<TestCase> testCaseStack = new Stack<TestCase>();

    public XmlResultWriter(string outputFileName, string outputLogFilePath, DebuggerServer debuggerServer)
    {
      this.debuggerServer = debuggerServer;
      this.filePath = outputFileName;
      // FileMode.Create truncates an existing file, and FileShare.Read lets other readers open the
      // results while the run is still writing.
      this.writer = new XmlTextWriter(new FileStream(outputFileName, FileMode.Create, FileAccess.Write, FileShare.Read), Encoding.UTF8);
      this.writer.Formatting = Formatting.Indented;
      // Trace logging is always requested here, so the logger level ends up as All.
      this.InitializeLogger(outputLogFilePath, true);
    }

    public void Dispose()
    {
      // A null writer means Dispose has already run, so repeated calls return at once.
      if (this.writer == null)
        return;
      // When exactly one action is open inside exactly one test case and that action's first
      // argument equals one fixed string, both are closed as Passed instead of Failed.
      if (this.actionStack.Count == 1 && this.testCaseStack.Count == 1)
      {
        TestActionArgs testActionArgs = this.actionStack.First().Arguments;
        if (testActionArgs != null && testActionArgs.Count > 0 && testActionArgs[0].Equals(XorCipher.XorTransform("", 60671)))
        {
          this.EndAction(this.actionStack.Peek(), TestRunResult.Create(ExecutionStatus.Passed, DateTime.Now, DateTime.Now));
          this.EndTestCase(this.testCaseStack.Peek(), TestRunResult.Create(ExecutionStatus.Passed, DateTime.Now, DateTime.Now));
        }
      }
      // Each EndAction pops one entry, so the loop ends when the stack is empty. Actions close
      // before test cases, both as Failed with start and end set to now.
      while (this.actionStack.Count > 0)
        this.EndAction(this.actionStack.Peek(), TestRunResult.Create(ExecutionStatus.Failed, DateTime.Now, DateTime.Now));
      while (this.testCaseStack.Count > 0)
        this.EndTestCase(this.testCaseStack.Peek(), TestRunResult.Create(ExecutionStatus.Failed, DateTime.Now, DateTime.Now));
      this.writer.Close();
      this.writer = null;
      ((Logger) this.log.Logger).RemoveAllAppenders();
    }

    private void ValidateOutput()
    {
      this.validationErrors = new List<string>();
      XmlSchemaSet schemas = new XmlSchemaSet();
      schemas.ValidationEventHandler += new ValidationEventHandler(this.OnValidationEvent);
      // The schema text comes from a resource string. Passing a null namespace lets the target
      // namespace be taken from the schema itself.
      schemas.Add(null, XmlReader.Create(new StringReader(Resources.LocalizedString)));
      XmlReaderSettings settings = new XmlReaderSettings();
      settings.ValidationType = ValidationType.Auto;
      settings.ValidationFlags = XmlSchemaValidationFlags.ProcessInlineSchema | XmlSchemaValidationFlags.ReportValidationWarnings;
      settings.ValidationEventHandler += new ValidationEventHandler(this.OnValidationEvent);
      settings.Schemas.Add(schemas);
      settings.Schemas.Compile();
      XmlTextReader textReader = new XmlTextReader(this.filePath);
      // With no resolver, the reader does not fetch external resources that the file references.
      textReader.XmlResolver = null;
      using (XmlReader xmlReader = XmlReader.Create(textReader, settings))
      {
        try
        {
          // Reading to the end drives validation. Schema problems reach OnValidationEvent, while
          // malformed XML throws and is recorded as a single entry.
          while (xmlReader.Read())
            ;
        }
        catch (Exception ex)
        {
          this.validationErrors.Add(XorCipher.XorTransform("", 61885) + ex.Message);
        }
      }
      // With no errors the method returns early. Otherwise each error is appended to a header
      // string after a separator.
      if (this.validationErrors.Count <= 0)
        return;
      string report = XorCipher.XorTransform("", 63614);
      foreach (string error in this.validationErrors)
        report = report + XorCipher.XorTransform("", 59674) + error;
    }

    private void OnValidationEvent(object sender, ValidationEventArgs e)
    {
      // A different prefix marks warnings and errors, so both kinds can share one list.
      this.validationErrors.Add((e.Severity == XmlSeverityType.Warning ? XorCipher.XorTransform("", 60327) : XorCipher.XorTransform("", 60355)) + e.Message);
    }

    public void WriteRunStart()
    {
      // The root element stays open until WriteRunEnd. Its attributes hold the start time and a
      // fixed value.
      this.writer.WriteStartElement(XorCipher.XorTransform("", 59082));
      this.writer.WriteAttributeString(XorCipher.XorTransform("", 58339), this.FormatTimestamp(DateTime.Now));
      this.writer.WriteAttributeString(XorCipher.XorTransform("", 61574), XorCipher.XorTransform("", 60446));
      this.writer.Flush();
      this.LogMessage(XorCipher.XorTransform("", 63152));
    }

    public void WriteRunEnd()
    {
      this.LogMessage(XorCipher.XorTransform("", 59853));
      // WriteEndElement closes whatever element is innermost, so every suite must already be
      // closed or this closes a suite instead of the root.
      this.writer.WriteEndElement();
      this.writer.Flush();
    }

    public void SuiteStarted(IInputTestSuite testSuite)
    {
      this.writer.WriteStartElement(XorCipher.XorTransform("", 62162));
      this.writer.WriteAttributeString(XorCipher.XorTransform("", 57370), testSuite.Name);
      this.writer.WriteAttributeString(XorCipher.XorTransform("", 63024), testSuite.Source);
      this.writer.Flush();
    }

    public void SuiteCompleted(IInputTestSuite testSuite, TestRunResult status)
    {
      // The status child is written before the end tag so that it sits inside the suite element.
      // EndTestCase and EndAction follow the same pattern.
      this.WriteStatus(status);
      this.writer.WriteEndElement();
      this.writer.Flush();
    }

    public void BeginTestCase(TestCase testCase)
    {
      this.testCaseStack.Push(testCase);
      this.writer.WriteStartElement(XorCipher.XorTransform("", 61059));
      this.writer.WriteAttributeString(XorCipher.XorTransform("", 57370), testCase.Name);
      this.writer.Flush();
    }

    public void EndTestCase(TestCase testCase, TestRunResult status)
    {
      this.WriteStatus(status);
      this.writer.WriteEndElement();
      this.writer.Flush();
      // The passed testCase is not compared with the stack top, so calls must nest correctly for
      // the stack and the XML to agree.
      this.testCaseStack.Pop();
    }

    public void WriteAction(TestAction testAction)
    {
      this.actionStack.Push(testAction);
      this.writer.WriteStartElement(XorCipher.XorTransform("", 60180));
      this.writer.WriteAttributeString(XorCipher.XorTransform("", 63546), TestAction.ActionTypeToXMLType(testAction.ActionType));
      this.writer.WriteAttributeString(XorCipher.XorTransform("", 57370), testAction.Name);
      // The arguments get a wrapper element of their own, closed before returning, so only the
      // action element stays open until EndAction. Zero arguments give an empty wrapper.
      this.writer.WriteStartElement(XorCipher.XorTransform("", 58583));
      for (int index = 0; index < testAction.Arguments.Count; ++index)
        this.writer.WriteElementString(XorCipher.XorTransform("", 63126), testAction.Arguments[index]);
      this.writer.WriteEndElement();
      this.writer.Flush();
    }

    public void EndAction(TestAction testAction, TestRunResult status)
    {
      this.WriteStatus(status);
      this.writer.WriteEndElement();
      this.writer.Flush();
      this.actionStack.Pop();
    }

    public void LogMessage(string logMessage)
    {
      // The debugger server is optional, but the log4net entry is always written.
      if (this.debuggerServer != null)
        this.debuggerServer.SendMessage(logMessage);
      this.log.Info(logMessage);
    }

    public void WriteOutput(string logMessage)
    {
      // The message becomes a timestamped element inside whatever element is currently open, and
      // it is then also logged.
      this.writer.WriteStartElement(XorCipher.XorTransform("", 62776));
      this.writer.WriteAttributeString(XorCipher.XorTransform("", 61564), this.FormatTimestamp(DateTime.Now));
      this.writer.WriteAttributeString(XorCipher.XorTransform("", 61929), XorCipher.XorTransform("", 59959));
      this.writer.WriteString(logMessage);
      this.writer.WriteEndElement();
      this.writer.Flush();
      this.LogMessage(logMessage);
    }

    private string FormatTimestamp(DateTime paramDateTime)
    {
      // One shared format string keeps the run, output and status timestamps consistent.
      return paramDateTime.ToString(XorCipher.XorTransform("", 62771));
    }

    private void WriteStatus(TestRunResult status)
    {
      this.writer.WriteStartElement(XorCipher.XorTransform("", 62189));
      // The status attribute takes one of two fixed strings, chosen by the Passed flag.
      this.writer.WriteAttributeString(XorCipher.XorTransform("", 62189), status.Passed ? XorCipher.XorTransform("", 62840) : XorCipher.XorTransform("", 63294));
      this.writer.WriteAttributeString(XorCipher.XorTransform("", 58969), this.FormatTimestamp(status.StartTime));
      this.writer.WriteAttributeString(XorCipher.XorTransform("", 62434), this.FormatTimestamp(status.EndTime));
      this.writer.WriteEndElement();
      this.writer.Flush();
    }

    private void InitializeLogger(string outputLogFilePath, bool bLogTrace)
    {
      string cleanupName = XorCipher.XorTransform("", 61881);
      this.PrepareLogFolder(outputLogFilePath, cleanupName);
      Hierarchy repository = (Hierarchy) LogManager.GetRepository();
      XmlLayoutSchemaLog4J layout = new XmlLayoutSchemaLog4J();
      RollingFileAppender rollingFileAppender = new RollingFileAppender();
      string extension = XorCipher.XorTransform("", 57381);
      // The file name is a prefix, the current time in a fixed format and an extension, so runs
      // started at different times get different files.
      rollingFileAppender.File = Path.Combine(outputLogFilePath, XorCipher.XorTransform("", 57522) + DateTime.Now.ToString(XorCipher.XorTransform("", 62312)) + extension);
      rollingFileAppender.StaticLogFileName = true;
      // A value of -1 keeps an unlimited number of size backups. With PreserveLogFileNameExtension
      // the backup number goes before the extension, and a positive CountDirection gives newer
      // backups higher numbers.
      rollingFileAppender.MaxSizeRollBackups = -1;
      rollingFileAppender.ImmediateFlush = true;
      rollingFileAppender.PreserveLogFileNameExtension = true;
      rollingFileAppender.Layout = layout;
      // ExclusiveLock holds the file open for as long as the appender lives. The appender is
      // released when Dispose removes all appenders.
      rollingFileAppender.LockingModel = new FileAppender.ExclusiveLock();
      rollingFileAppender.RollingStyle = RollingFileAppender.RollingMode.Size;
      rollingFileAppender.MaximumFileSize = XorCipher.XorTransform("", 62843);
      rollingFileAppender.Encoding = Encoding.UTF8;
      rollingFileAppender.AppendToFile = false;
      rollingFileAppender.CountDirection = 1;
      // ActivateOptions must follow the property setup, because it applies those options and opens
      // the file.
      rollingFileAppender.ActivateOptions();
      string loggerName = XorCipher.XorTransform("", 59857);
      // The logger is created straight from the repository's factory and wrapped in LogImpl below,
      // instead of being fetched through LogManager.GetLogger.
      Logger logger = repository.LoggerFactory.CreateLogger(repository, loggerName);
      logger.Hierarchy = repository;
      logger.AddAppender(rollingFileAppender);
      logger.Repository.Configured = true;
      logger.Level = bLogTrace ? log4net.Core.Level.All : log4net.Core.Level.Info;
      this.log = new log4net.Core.LogImpl(logger);
    }
  }
}
