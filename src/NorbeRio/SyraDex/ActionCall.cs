/*
 * Holds what a test keyword needs at run time: an argument store, the call object that hands those
 * arguments to a keyword, keyword definitions that parse their argument declarations and run a
 * callback, a test exception type, and helpers for wildcards, array slices and durations. An
 * ActionCall bundles a keyword with its ProcessedArgs. The keyword's Call receives that
 * ActionCall, reads arguments through its typed ArgAs methods, and may throw TestException on bad
 * values. TimeSpanFromString from TestHelpers backs ArgAsTimeSpan.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

namespace NorbeRio.SyraDex
{
    /// <summary>
    /// Stores named arguments under a normalized key plus an ordered list of positional extras;
    /// every named access first passes the name through TestCaseVariable.CleanVariableName and then
    /// lowercases it, so "Timeout" and "timeout" reach the same entry.
    /// </summary>
    public class ProcessedArgs
    {
        /// <summary>
        /// Keys are always stored cleaned and lowercased by the indexer setter, so reads must
        /// normalize the same way or they will miss.
        /// </summary>
        Dictionary<string, string> args = new Dictionary<string, string>();
        public List<string> VariableArgs = new List<string>();

        /// <summary>
        /// Unlike the indexer getter, a missing name returns false here instead of throwing
        /// KeyNotFoundException.
        /// </summary>
        public bool TryGetNamedArg(string name, out string value)
        {
            name = TestCaseVariable.CleanVariableName(name);
            return args.TryGetValue(name.ToLower(), out value);
        }
        public string this[string name]
        {
            get
            {
                name = TestCaseVariable.CleanVariableName(name);
                return args[name.ToLower()];
            }
            set
            {
                name = TestCaseVariable.CleanVariableName(name);
                args[name.ToLower()] = value;
            }
        }
        public bool ContainsNamedArg(string name)
        {
            name = TestCaseVariable.CleanVariableName(name);
            return args.ContainsKey(name.ToLower());
        }
        /// <summary>
        /// Named pairs come first in dictionary enumeration order, then the variable arguments, all
        /// joined by ", "; for example {x=1} with VariableArgs [p, q] gives "x=1, p, q".
        /// </summary>
        public string ToDisplayList()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            bool isFirstArg = true;
            foreach (KeyValuePair<string, string> item in args)
            {
                if (!isFirstArg)
                {
                    builder.Append(", ");
                }

                builder.Append(string.Format("{0}={1}", item.Key, item.Value));
                isFirstArg = false;
            }
            //variable length
            for (int i = 0; i < VariableArgs.Count; i++)
            {
                // The separator before the first variable argument is needed only when at least
                // one named pair was already written.
                if (i == 0 && !isFirstArg)
                    builder.Append(", ");

                builder.Append(VariableArgs[i]);
                if (i < VariableArgs.Count - 1)
                {
                    builder.Append(", ");
                }
            }
            return builder.ToString();
        }
        public override string ToString()
        {
            return this.ToDisplayList();
        }
    }
    /// <summary>
    /// Binds one invocation: the keyword being run, its processed arguments, the processor driving
    /// the test and an opaque continuation value; instances are built only through Create.
    /// </summary>
    public class ActionCall
    {
        public ITestProcessor TestCaseProcessor;

        private TestAction action;
        private KeywordDefinition keyword;
        private ProcessedArgs args;
        private object continuationValue;

        public TestAction Action
        {
            get { return action; }
            private set { action = value; }
        }
        public KeywordDefinition Keyword
        {
            get { return keyword; }
            private set { keyword = value; }
        }
        ProcessedArgs arguments
        {
            get { return args; }
            set { args = value; }
        }
        public object ContinuationValue
        {
            get { return continuationValue; }
            private set { continuationValue = value; }
        }
        public List<string> VariableArgs
        {
            get { return arguments.VariableArgs; }
        }

        ActionCall(ITestProcessor testCaseProcessor, TestAction action, KeywordDefinition keyword, ProcessedArgs arguments, object continuationValue)
        {
            this.Action = action;
            this.Keyword = keyword;
            this.arguments = arguments;
            this.TestCaseProcessor = testCaseProcessor;
            this.ContinuationValue = continuationValue;
        }
        public static ActionCall Create(ITestProcessor testCaseProcessor, TestAction action, KeywordDefinition keyword, ProcessedArgs arguments, object continuationValue)
        {
            return new ActionCall(testCaseProcessor, action, keyword, arguments, continuationValue);
        }

        /// <summary>
        /// Delegates to ProcessedArgs, so names are cleaned and case-insensitive, and reading a
        /// missing name throws KeyNotFoundException.
        /// </summary>
        public string this[string name]
        {
            get
            {
                return args[name];
            }
            set
            {
                args[name] = value;
            }
        }
        public TimeSpan ArgAsTimeSpan(string name)
        {
            string value = this[name];
            return TestHelpers.TimeSpanFromString(value);
        }
        /// <summary>
        /// Empty or whitespace-only values yield 0 rather than an error; anything else goes through
        /// int.Parse with the current culture, and a parse failure is rethrown as TestException
        /// with the original as inner exception.
        /// </summary>
        public int ArgAsInt(string name)
        {
            string value = this[name];
            if (value.Trim().Length > 0)
            {
                try
                {
                    return int.Parse(value);
                }
                catch (Exception ex)
                {
                    throw new TestException(string.Format("Expected an int, cannot convert '{0}'.", value), ex);
                }
            }
            return 0;
        }
        /// <summary>
        /// Same rule as ArgAsInt: blank means 0, and unparsable text becomes a TestException.
        /// </summary>
        public double ArgAsDouble(string name)
        {
            string value = this[name];
            if (value.Trim().Length > 0)
            {
                try
                {
                    return double.Parse(value);
                }
                catch (Exception ex)
                {
                    throw new TestException(string.Format("Expected a double, cannot convert '{0}'.", value), ex);
                }
            }
            return 0;
        }
        /// <summary>
        /// Matching is case-insensitive because string.Compare is called with ignoreCase true;
        /// "true" and "yes" give true, "false", "no" and "off" give false, and anything else is
        /// read as an integer where nonzero is true, so "2" is true, "0" is false and "abc" throws
        /// TestException.
        /// </summary>
        public bool ArgAsBool(string name)
        {
            string value = this[name];
            if (string.Compare(value, "true", true) == 0)
            {
                return true;
            }
            if (string.Compare(value, "yes", true) == 0)
            {
                return true;
            }
            if (string.Compare(value, "false", true) == 0 || string.Compare(value, "no", true) == 0)
            {
                return false;
            }
            if (string.Compare(value, "off", true) == 0)
            {
                return false;
            }

            try
            {
                return int.Parse(value) != 0;
            }
            catch
            {
                throw new TestException(string.Format("Expected a boolean (true/false, yes/no, 1/0) type, cannot convert '{0}'.", value));
            }
        }
        public override string ToString()
        {
            // give a string that can be used to call this function again
            return string.Format("{0}({1})", Action.Name, Action.Arguments.ToDisplayList());
        }
    }
    /// <summary>
    /// Describes a callable keyword by name, its ordered named parameters and at most one
    /// variable-length parameter; subclasses supply how the call runs.
    /// </summary>
    public abstract class KeywordDefinition
    {
        private string name;
        private List<ArgumentDefinition> namedArgs;
        private ArgumentDefinition variableArgument;

        public string Name
        {
            get { return name; }
            private set { name = value; }
        }
        public List<ArgumentDefinition> NamedArguments
        {
            get { return namedArgs; }
            private set { namedArgs = value; }
        }
        public ArgumentDefinition VariableArgument
        {
            get { return variableArgument; }
            private set { variableArgument = value; }
        }

        public abstract TestFunctionReturnValues Call(ActionCall callParams);

        /// <summary>
        /// With no declaration given, the keyword gets an empty named-argument list rather than
        /// null, and no variable argument.
        /// </summary>
        protected KeywordDefinition(string name)
        {
            this.Name = name;
            this.NamedArguments = new List<ArgumentDefinition>();
            this.VariableArgument = null;
        }

        protected KeywordDefinition(string name, List<ArgumentDefinition> namedArgs, ArgumentDefinition variableArgument)
        {
            this.Name = name;
            this.NamedArguments = namedArgs;
            this.VariableArgument = variableArgument;
        }
    }
    /// <summary>
    /// A keyword whose behaviour is a delegate, with its parameters parsed from a comma-separated
    /// declaration string.
    /// </summary>
    public class CodeDefinedKeywordDefinition : KeywordDefinition
    {
        private Func<ActionCall, TestFunctionReturnValues> callbackFunc;

        public Func<ActionCall, TestFunctionReturnValues> CallbackFunc
        {
            get { return callbackFunc; }
            private set { callbackFunc = value; }
        }

        private CodeDefinedKeywordDefinition(string name, List<ArgumentDefinition> namedArgs, ArgumentDefinition variableArgument, Func<ActionCall, TestFunctionReturnValues> callbackFunc)
            : base(name, namedArgs, variableArgument)
        {
            this.CallbackFunc = callbackFunc;
        }
        public static CodeDefinedKeywordDefinition Create(string name, string argDeclaration, Func<ActionCall, TestFunctionReturnValues> callbackFunc)
        {
            List<ArgumentDefinition> namedArgs;
            ArgumentDefinition variableArg;
            ParseArgDeclaration(argDeclaration, out namedArgs, out variableArg);
            return new CodeDefinedKeywordDefinition(name, namedArgs, variableArg, callbackFunc);
        }
        /// <summary>
        /// Each comma-separated entry is trimmed and skipped if blank or if
        /// CreateFromStringDefinition returns null; entries flagged Variable replace any earlier
        /// variable argument, so the last one wins, while the rest keep their declared order in
        /// namedArgs.
        /// </summary>
        static void ParseArgDeclaration(string argDeclaration, out List<ArgumentDefinition> namedArgs, out ArgumentDefinition variableArg)
        {
            namedArgs = new List<ArgumentDefinition>();
            variableArg = null;
            string[] entries = argDeclaration.Split(',');
            for (int i = 0; i < entries.Length; i++)
            {
                if (entries[i] == null)
                {
                    continue;
                }
                string definition = entries[i].Trim();
                if (definition.Length == 0)
                {
                    continue;
                }
                ArgumentDefinition def = ArgumentDefinition.CreateFromStringDefinition(definition);
                if (def == null)
                {
                    continue;
                }
                if (def.Variable)
                {
                    variableArg = def;
                }
                else
                {
                    namedArgs.Add(def);
                }
            }
        }
        public override TestFunctionReturnValues Call(ActionCall callParams)
        {
            return this.CallbackFunc(callParams);
        }
    }
    public class TestException : Exception
    {
        public TestException(string msg)
            : base(msg)
        {
        }
        public TestException(string msg, Exception innerException)
            : base(msg, innerException)
        {
        }
        /// <summary>
        /// The exception message falls back to detail when msg is null or empty.
        /// </summary>
        public TestException(string msg, string detail)
            : base(string.IsNullOrEmpty(msg) ? detail : msg)
        {
        }
        public TestException(string msg, string msg2, Exception innerException)
            : base(msg, innerException)
        {
        } 
    }

    public static class TestHelpers
    {
        /// <summary>
        /// Escapes the whole pattern, then turns the escaped "*" into ".*" and "?" into ".",
        /// anchored at both ends; for example "*.txt" becomes "^.*\.txt$", so the whole input must
        /// match.
        /// </summary>
        public static string WildcardToRegex(string pattern)
        {
            return "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        }
        public static bool IsWildcardMatch(string input, string pattern, bool ignoreCase)
        {
            return Regex.IsMatch(input, WildcardToRegex(pattern), ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }
        /// <summary>
        /// Takes everything from startIndex to the end; for example [a, b, c, d] from 1 gives [b,
        /// c, d].
        /// </summary>
        public static T[] RangeSubset<T>(this T[] array, int startIndex)
        {
            return RangeSubset(array, startIndex, array.Length - startIndex);
        }
        public static T[] RangeSubset<T>(this T[] array, int startIndex, int length)
        {
            T[] subset = new T[length];
            // Array.Copy throws if startIndex plus length runs past the source array.
            Array.Copy(array, startIndex, subset, 0, length);
            return subset;
        }

        public static TimeSpan TimeSpanFromString(string value)
        {
            //we want to support the following:
            //#####X where X= ms, sec, min, hr, yr, s, m, h, y, d, day, days, etc.
            if (!Regex.IsMatch(value, @"^(\d+(?:ms|sec|seconds|min|minutes|hr|hours|yr|years|s|m|h|y|d|day|days)[ ]*)+$"))
            {
                // Text that is not entirely number-unit pairs is read as plain seconds, so "1.5"
                // becomes 1.5 seconds and other text lets double.Parse throw.
                return TimeSpan.FromSeconds(double.Parse(value));
            }
            
            // Each number-unit pair adds to one bucket; for example "1h30m" gives hr=1 and min=30,
            // which is 1:30:00.
            MatchCollection matches = Regex.Matches(value, @"(?<length>\d+)(?<units>ms|sec|seconds|min|minutes|hr|hours|yr|years|s|m|h|y|d|day|days)[ ]*");
            int ms = 0; int sec = 0; int min = 0; int hr = 0; int day = 0;
            foreach (Match match in matches)
            {
                int len = int.Parse(match.Groups["length"].Value);
                if (match.Groups["units"] == null)
                    sec += len;
                else
                    switch (match.Groups["units"].Value)
                    {
                        case "ms":
                            ms += len;
                            break;
                        case "sec":
                        case "seconds":
                        case "s":
                            sec += len;
                            break;
                        case "min":
                        case "minutes":
                        case "m":
                            min += len;
                            break;
                        case "hr":
                        case "hours":
                        case "h":
                            hr += len;
                            break;
                        case "yr":
                        case "years":
                        case "y":
                            // Years are counted as a fixed 365 days, so "2y" adds 730 days.
                            day += 365 * len;
                            break;
                        case "d":
                        case "day":
                        case "days":
                            day += len;
                            break;
                    }
            }
            // The TimeSpan constructor normalizes overflowing parts, so 90 minutes becomes 1 hour
            // 30 minutes.
            return new TimeSpan(day, hr, min, sec, ms);
        }
    }
}
