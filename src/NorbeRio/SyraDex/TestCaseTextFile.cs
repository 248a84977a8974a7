/*
 * Parses a test-table text file into a TestCaseDatabase of test cases, user keywords and scalar
 * variables. LoadTable opens the file and calls ReadAndProcessRow until end of file. ReadNextRow
 * turns each physical line into cleaned cells, splitting on tabs for .csv files and on pipes
 * otherwise. A row of asterisk-wrapped headers such as "*** Test Cases ***" switches the current
 * section, and later rows go to the matching process method. The current test case or keyword and
 * its action list are kept in fields between rows, so rows with an empty first cell add to the
 * item started by an earlier row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace NorbeRio.SyraDex
{
    public class TestCaseTextFile
    {
        public String FileName { get; private set; }
        /// <summary>
        /// Opened by LoadTable and closed when it returns; ReadNextRow reads from it, so rows can
        /// only be read while LoadTable is running.
        /// </summary>
        public StreamReader CurrentFile;
        /// <summary>
        /// LoadTable never clears this, so loading the same instance twice adds every test case and
        /// keyword again.
        /// </summary>
        public TestCaseDatabase Database = new TestCaseDatabase();
        enum RowFormat { Tabbed, Piped };
        private RowFormat TestFileType { get { return type; } set { type = value; } }
        enum RowKind { None, Defaults, Variable, TestCase, Keyword };
        private RowKind CurrentItemType { get { return itemType; } set { itemType = value; } }
        /// <summary>
        /// Counts every physical line read, blank and comment lines included, so error messages
        /// point at the line in the file.
        /// </summary>
        int lineNumber;
        RowFormat type;
        RowKind itemType;
        /// <summary>
        /// Copied into each TestCase when that test case is created, so a Test Setup or Test
        /// Teardown setting only affects test cases that come after it in the file.
        /// </summary>
        public TestAction DefaultTestSetup;
        public TestAction DefaultTestTeardown;
        /// <summary>
        /// State of the item being built; ChangeContext does not reset it, so a row with an empty
        /// name cell after a new section header still adds to the last test case or keyword.
        /// </summary>
        List<TestAction> currentCommandList;
        SettingsTable currentSettingsList;
        TestCase currentTestCase;
        CodeKeyword currentKeyword;
        private TestCaseTextFile(String path)
        {
            FileName = path;
            // The extension is compared without regard to case, so "A.CSV" is also read as
            // tab-separated.
            if (string.Compare(Path.GetExtension(path), ".csv", true) == 0)
            {
                TestFileType = RowFormat.Tabbed;
            }
            else
            {
                TestFileType = RowFormat.Piped;
            }
            CurrentItemType = RowKind.None;
        }
        public static TestCaseTextFile Create(string fileName)
        {
            return new TestCaseTextFile(fileName);
        }
        public void LoadTable()
        {
            lineNumber = 0;
            FileStream fileStream = new FileStream(FileName, FileMode.Open,
            FileAccess.Read, FileShare.ReadWrite);
            // The true flag lets a byte order mark at the start of the file override code page
            // 1252.
            CurrentFile = new StreamReader(fileStream, Encoding.GetEncoding(1252), true);
            try
            {
                while (ReadAndProcessRow())
                { }
            }
            finally
            {
                // Closing the reader also closes the FileStream, even when a parse error is thrown
                // from the loop.
                CurrentFile.Close();
            }
        }
        public string[] ReadNextRow()
        {
            string line;
            // Keeps reading lines until one yields at least one cell that survives trimming, and
            // returns null only at end of file.
            while ((line = CurrentFile.ReadLine()) != null)
            {
                lineNumber++;
                string[] row;
                switch (TestFileType)
                {
                    case RowFormat.Tabbed:
                        if (!ReadNextTabbedRow(line, out row))
                        {
                            continue;
                        }
                        break;
                    case RowFormat.Piped:
                        if (!ReadNextPipedRow(line, out row))
                        {
                            continue;
                        }
                        break;
                    default:
                        return null; //file is not loaded
                }
                if (row == null)
                    return null;
                // Trim off empty cell entries at the end
                int i, lastUsed = row.Length - 1;
                for (i = row.Length - 1; i >= 0; --i)
                {
                    if (!String.IsNullOrEmpty(row[i].Trim()))
                        break;
                    lastUsed = i - 1;
                }
                // Unescape the cell contents
                for (i = 0; i <= lastUsed; ++i)
                    unescapeString(ref row[i], true);

                // Trim comments
                for (int j = 0; j <= lastUsed; j++)
                    if (row[j].Length != 0 && row[j][0] == '#')
                    {
                        lastUsed = j - 1;
                        break;
                    }

                if (lastUsed == row.Length - 1)
                    return row;
                else if (lastUsed == -1) // empty row - don't return it
                    continue;
                return row.Take(lastUsed + 1).ToArray();
            }

            return null;
        }
        public bool ReadNextTabbedRow(string line, out string[] cells)
        {
            // A tab-separated line keeps its empty cells, so two tabs in a row give an empty cell
            // between them.
            if (line.Trim().Length == 0)
            {
                cells = null;
                return false;
            }
            cells = line.Split('\t');
            return true;
        }

        public bool ReadNextPipedRow(string line, out string[] cells)
        {
            int cell;
            int len = line.Length;
            // Blank lines are skipped, but a line with text that does not start with '|' reaches
            // the error below.
            if (len == 0 || (line[0] != '|' && line.Trim().Length == 0))
            {
                cells = null;
                return false;
            }
            List<string> cleanCells = new List<string>();
            if (line[0] != '|')
            {
                ThrowErrorWithLineNumber("Piped row must start with |");
            }
            // Escaped pipes are swapped for U+FFFF so Split does not cut on them, and they are
            // turned back into '|' per cell without the backslash.
            line = line.Replace("\\|", "\uFFFF");
            cells = line.Split('|');
            // Skip the part in front of the first cell separator
            for (cell = 1; cell < cells.Length; cell++)
            {
                // The part behind the last cell separator is not a cell
                if (cell == cells.Length - 1 && cells[cell].Length == 0)
                    continue;
                // Restore any escaped | chars
                cells[cell] = cells[cell].Replace('\uFFFF', '|');
                // Each cell must be padded with one space on each side; for "| a | b |" the pieces
                // " a " and " b " become "a" and "b".
                int skip_chars = 2;
                if (cells[cell].Length < 2 || cells[cell][0] != ' ')
                {
                    ThrowErrorWithLineNumber("Piped cell does not use <> tags and is empty");
                }
                if (cell + 1 < cells.Length)
                {
                    if (cells[cell][cells[cell].Length - 1] != ' ')
                    {
                        ThrowErrorWithLineNumber("Piped cell does not use <> tags and is empty");
                    }
                }
                else
                {
                    // The last piece of a row with no closing '|' only needs its leading space
                    // removed, so in "| a | b" the piece " b" becomes "b".
                    skip_chars--;
                }
                cells[cell] = cells[cell].Substring(1, cells[cell].Length - skip_chars);
                cleanCells.Add(cells[cell]);
            }
            cells = cleanCells.ToArray();
            return true;
        }
        private void
        unescapeString(ref string data, bool trim)
        {
            char c;
            StringBuilder result = new StringBuilder();
            // A cell wrapped in double quotes loses them and doubled quotes become one, so "\"say
            // \"\"hi\"\"\"" becomes: say "hi"; a bare "\"\"" is left as is because its length is
            // not above 2.
            if (data.Length > 2 && data[0] == '"' && data[data.Length - 1] == '"')
            {
                data = data.Substring(1, data.Length - 2);
                data = data.Replace("\"\"", "\"");
            }
            for (int i = 0; i < data.Length; i++)
            {
                c = data[i];
                // Each run of whitespace becomes one space, and runs at the start or end are
                // dropped, so "  a \t b  " becomes "a b".
                if (char.IsWhiteSpace(c))
                {
                    int charactersaved = 0;
                    while (i + charactersaved + 1 < data.Length && char.IsWhiteSpace(data[i + charactersaved + 1]))
                    {
                        charactersaved++;
                    }
                    if (i != 0 && i + charactersaved + 1 < data.Length)
                    {
                        result.Append(' ');
                    }
                    i += charactersaved;
                    continue;
                }
                // Escaped characters are appended directly and skip the whitespace rule, so "\ a"
                // keeps its leading space as " a".
                if (c == '\\')
                {
                    int charsLeft = data.Length - 1 - i;
                    // A lone backslash at the end of the cell is dropped.
                    if (charsLeft == 0)
                        continue;
                    c = data[++i];
                    switch (c)
                    {
                        case '\\': result.Append("\\"); continue;
                        case '$': ThrowErrorWithLineNumber("Invalid call to unescapeString"); continue;
                        case 'n': result.Append('\n'); continue;
                        case 't': result.Append('\t'); continue;
                        case 'r': result.Append('\r'); continue;
                        // Any other escaped character stands for itself, so "\x" gives "x".
                        default: result.Append(c); continue;
                    }
                }
                else
                {
                    result.Append(c);
                }
            }
            data = result.ToString();
        }
        private void ThrowErrorWithLineNumber(string errorMessage)
        {
            throw new TestException("Line " + lineNumber.ToString() +
                                  " Error: " + errorMessage);
        }

        // Reads the next command or directive from the input file.
        public bool ReadAndProcessRow()
        {
            string[] row = ReadNextRow();
            if (row == null)
            {
                return false; // End of file
            }
            // Header rows are consumed here, and rows before any header or under an unknown header
            // are ignored.
            if (ChangeContext(row[0]) ||
                CurrentItemType == RowKind.None) return true;
            switch (CurrentItemType)
            {
                case RowKind.Defaults:
                    processSettingItem(row); break;
                case RowKind.Variable:
                    processVariableItem(row); break;
                case RowKind.TestCase:
                    processActionItem(row); break;
                case RowKind.Keyword:
                    processActionItem(row); break;
                default:
                    break;
            }
            return true;
        }
        bool ChangeContext(String line)
        {
            // Because cells are already unescaped, "***  Test   Cases ***" arrives as "*** Test
            // Cases ***" and gives the name "Test Cases".
            Match m = Regex.Match(line, @"^\s*\*+\s*(?<name>[^\*]+?)\s*\*+\s*$");
            if (!m.Success)
            {
                return false;
            }
            string name = m.Groups["name"].Value;
            switch (name.ToLower())
            {
                case "setting":
                case "settings":
                case "metadata":
                    CurrentItemType = RowKind.Defaults;
                    break;
                case "variable":
                case "variables":
                    CurrentItemType = RowKind.Variable;
                    break;
                case "test case":
                case "test cases":
                    CurrentItemType = RowKind.TestCase;
                    break;
                case "keyword":
                case "keywords":
                case "user keyword":
                case "user keywords":
                    CurrentItemType = RowKind.Keyword;
                    break;
                // An unknown header makes the rows after it be ignored until the next known
                // header.
                default:
                    CurrentItemType = RowKind.None;
                    break;
            }
            return true;
        }
        void processSettingItem(string[] row)
        {
            // The name must contain a non-whitespace character, so an empty first cell under a
            // settings header throws.
            Match m = Regex.Match(row[0], @"^\s*(?<name>\S.*?)\s*$");
            if (!m.Success)
                ThrowErrorWithLineNumber("Failed to parse command line: " + row[0]);
            string type = m.Groups["name"].Value;
            if (string.Compare(type, "Test Setup", true) == 0)
            {
                if (row.Length < 2 || string.IsNullOrEmpty(row[1]))
                    ThrowErrorWithLineNumber("Setup and Teardown need the name of an action");
                // Arguments are the cells after the action name, with trailing empty cells
                // removed; the name "na" leaves no default setup.
                DefaultTestSetup = CreateTestAction(TestAction.ActionTypes.Setup, row[1], null, cleanTrailingWhiteSpaceCellsFromArray(row, 2));
                return;
            }
            // Setting names other than Test Setup and Test Teardown are ignored.
            if (string.Compare(type, "Test Teardown", true) == 0)
            {
                if (row.Length < 2 || string.IsNullOrEmpty(row[1]))
                    ThrowErrorWithLineNumber("Setup and Teardown need the name of an action");
                DefaultTestTeardown = CreateTestAction(TestAction.ActionTypes.Teardown, row[1], null, cleanTrailingWhiteSpaceCellsFromArray(row, 2));
            }
        }
        void processActionItem(string[] row)
        {
            if (row.Length < 2)
                ThrowErrorWithLineNumber("Test case and keyword rows need a name and an action");
            string name = row[0];
            string action = row[1];
            int startingFunctionParametersOffset = 2;
            string returnVariableName = null;
            // A non-empty first cell starts a new test case or keyword with a fresh action list
            // and settings table; an empty one adds to the current item.
            if (name.Length > 0)
            {
                currentCommandList = new List<TestAction>();
                currentSettingsList = new SettingsTable();
                if (CurrentItemType == RowKind.TestCase)
                {
                    currentKeyword = null;
                    currentTestCase = new TestCase();
                    currentTestCase.Name = name;
                    currentTestCase.Actions = currentCommandList;
                    currentTestCase.Settings = currentSettingsList;
                    currentTestCase.Setup = DefaultTestSetup;
                    currentTestCase.TearDown = DefaultTestTeardown;
                    currentTestCase.Path = FileName;
                    Database.TestCases.Add(currentTestCase);
                }
                else
                {
                    currentTestCase = null;
                    currentKeyword = CodeKeyword.Create(name);
                    currentKeyword.actions = currentCommandList;
                    Database.Keywords.Add(currentKeyword);
                }
            }
            // Only reached with a null list when the first row of the file's items has an empty
            // name cell.
            if (currentCommandList == null)
            {
                ThrowErrorWithLineNumber("Keywords should have some sort of action");
            }
            // A bracketed action such as "[Setup]" is a per-item setting rather than a call.
            Match m = Regex.Match(action, @"^\s*\[(?<name>.+)\]\s*$");
            if (m.Success)
            {
                String type = m.Groups["name"].Value;
                if (currentTestCase != null && string.Compare(type, "Setup", true) == 0)
                {
                    if (row.Length < 3 || string.IsNullOrEmpty(row[2]))
                        ThrowErrorWithLineNumber("Setup and Teardown need the name of an action");
                    // This overrides the default setup copied in when the test case was created;
                    // "na" clears it to null.
                    currentTestCase.Setup = CreateTestAction(TestAction.ActionTypes.Setup, row[2], null, cleanTrailingWhiteSpaceCellsFromArray(row, 3));
                    return;
                }
                if (currentTestCase != null && string.Compare(type, "Teardown", true) == 0)
                {
                    if (row.Length < 3 || string.IsNullOrEmpty(row[2]))
                        ThrowErrorWithLineNumber("Setup and Teardown need the name of an action");
                    currentTestCase.TearDown = CreateTestAction(TestAction.ActionTypes.Teardown, row[2], null, cleanTrailingWhiteSpaceCellsFromArray(row, 3));
                    return;
                }
                // Each cell from index 2 onward defines one named argument of the keyword, in
                // order.
                if (currentKeyword != null && string.Compare(type, "Arguments", true) == 0)
                {
                    string[] arguments = cleanTrailingWhiteSpaceCellsFromArray(row, 2);
                    for (int j = 0; j < arguments.Length; j++)
                    {
                        ArgumentDefinition argument = ArgumentDefinition.CreateFromTableDefinition(arguments[j]);
                        currentKeyword.NamedArguments.Add(argument);
                    }
                    return;
                }
                // Any other bracketed name, and [Setup] or [Teardown] inside a keyword or
                // [Arguments] inside a test case, is stored as a generic setting.
                TestSetting setting = new TestSetting();
                setting.Name = type;
                TestCaseValue value;
                // Two or more value cells give a list, one gives a string, none gives "": "[Tags]
                // | a | b" stores ["a", "b"].
                if (row.Length > 3)
                {
                    value = new TestCaseListValues(cleanTrailingWhiteSpaceCellsFromArray(row, 2));
                }
                else
                {
                    value = new TestCaseStringValue(row.Length > 2 ? row[2] : "");
                }
                setting.Value = value;
                currentSettingsList.Add(setting);
                return;
            }
            // An action such as "${result}=" names the variable that receives the return value,
            // and the real action moves to the next cell.
            m = Regex.Match(action, @"^\s*(?<name>\$\{.+\})\s*=?\s*$");
            if (m.Success)
            {
                returnVariableName = TestCaseVariable.CleanVariableName(m.Groups["name"].Value);
                action = row[2];
                startingFunctionParametersOffset++;
            }
            // Arguments start right after the action cell, so for "| | ${r}= | Get Value | x |"
            // the action is "Get Value" with argument "x"; "na" is not special here.
            TestAction testAction = BuildTestAction(TestAction.ActionTypes.Keyword, action, returnVariableName, TestHelpers.RangeSubset(row, startingFunctionParametersOffset));
            currentCommandList.Add(testAction);
        }

        void processVariableItem(string[] row)
        {
            // Continuation rows are ignored, so values on them are not stored.
            if (row[0] == "...")
                return;
            Match m = Regex.Match(row[0], @"^\s*(?<name>[\$@]\{.+\})\s*=?\s*$");
            if (!m.Success)
                ThrowErrorWithLineNumber("Variables must have a name: " + row[0]);
            string varname = TestCaseVariable.CleanVariableName(m.Groups["name"].Value);
            // The whole match is used; row[0] was already unescaped, so it starts with '$' or '@',
            // and '@' list variables are skipped below.
            string fullName = m.Captures[0].Value;
            // Only scalar variables are stored
            if (fullName[0] != '$')
                return;
            // Only the first value cell is kept; extra cells on the row are ignored.
            String value = row.Length > 1 ? row[1] : "";
            // A name defined again overwrites the earlier value.
            Database.Variables[varname] = value;
        }

        /// <summary>
        /// Drops trailing null or empty cells from startIndex onward; ["Test Setup", "Open", "a",
        /// "", ""] from 2 gives ["a"], and a startIndex past the end gives an empty array.
        /// </summary>
        private string[] cleanTrailingWhiteSpaceCellsFromArray(string[] array, int startIndex)
        {
            int endIndex = array.Length - 1;
            while (endIndex >= startIndex && String.IsNullOrEmpty(array[endIndex]))
            {
                endIndex--;
            }
            if (endIndex < startIndex) return new string[] { };
            return TestHelpers.RangeSubset(array, startIndex, endIndex - startIndex + 1);
        }
        // An action named "na" stands for no action
        TestAction CreateTestAction(
            TestAction.ActionTypes type,
            string name,
            string returnVariableName,
            params string[] args)
        {
            // Used only for setup and teardown, so storing null lets a test case cancel the
            // default.
            if (string.Compare(name, "na", true) == 0)
            {
                return null;
            }
            return BuildTestAction(type, name, returnVariableName, args);
        }
        TestAction BuildTestAction(
            TestAction.ActionTypes type,
            string name,
            string returnVariableName,
            params string[] args)
        {
            // returnVariableName stays null for actions that assign no result.
            TestAction testAction = TestAction.Create(name, type);
            foreach (string a in args)
            {
                testAction.Arguments.Add(a);
            }
            testAction.ReturnVariableName = returnVariableName;
            return testAction;
        }
    }
}
