/*
 * Holds one parsed test step. TestActionArgs is an ordered list of raw argument strings, and
 * TestAction pairs a keyword name and step kind with those arguments, its settings and an optional
 * name of a variable for the return value. Name, ActionType and SourceInfo are fixed when Create
 * builds the action, while Arguments, Settings and ReturnVariableName are public fields filled in
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace NorbeRio.SyraDex
{
    public class TestActionArgs
    {
        public void Add(string argument)
        {
            m_List.Add(argument);
        }

        public int Count
        {
            get { return m_List.Count; }
        }

        /// <summary>
        /// Copies the array element by element in order, so later changes to the array do not
        /// affect the returned list.
        /// </summary>
        public static TestActionArgs Create(string[] args)
        {
            TestActionArgs destArgs = new TestActionArgs();
            for (int i = 0; i < args.Length; ++i)
            {
                destArgs.Add(args[i]);
            }
            return destArgs;
        }

        public string this[int i]
        {
            get { return m_List[i]; }
            set { m_List[i] = value; }
        }

        /// <summary>
        /// Joins the arguments with ", ", so ["a", "b"] becomes "a, b" and an empty list becomes an
        /// empty string.
        /// </summary>
        public string ToDisplayList()
        {
            StringBuilder str = new StringBuilder();
            for (int i = 0; i < m_List.Count; ++i)
            {
                if (i > 0)
                {
                    str.Append(", ");
                }
                str.Append(m_List[i]);
            }
            return str.ToString();
        }

        public override string ToString()
        {
            return ToDisplayList();
        }

        private List<String> m_List = new List<String>();
    }

    public class TestAction
    {
        public readonly string Name;
        public readonly ActionTypes ActionType;
        public readonly string SourceInfo;

        public TestActionArgs Arguments = new TestActionArgs();
        public SettingsTable Settings = new SettingsTable();
        public string ReturnVariableName;

        public enum ActionTypes
        {
            Keyword,
            Setup,
            Teardown,
        }

        /// <summary>
        /// Maps each enum member to its own name; any other value, such as an int cast to
        /// ActionTypes, throws TestException.
        /// </summary>
        public static string ActionTypeToXMLType(ActionTypes type)
        {
            switch (type)
            {
                case ActionTypes.Keyword: return "Keyword";
                case ActionTypes.Setup: return "Setup";
                case ActionTypes.Teardown: return "Teardown";
            }
            throw new TestException("Invalid Action Type");
        }

        private TestAction(string name, ActionTypes type, string sourceInfo)
        {
            Name = name;
            ActionType = type;
            SourceInfo = sourceInfo;
        }

        /// <summary>
        /// Actions built here carry string.Empty as SourceInfo, which the action processor checks
        /// with IsNullOrEmpty to leave the source location out of its log line.
        /// </summary>
        public static TestAction Create(string name, ActionTypes type)
        {
            return Create(name, type, string.Empty);
        }

        public static TestAction Create(string name, ActionTypes type, string sourceInfo)
        {
            return new TestAction(name, type, sourceInfo);
        }

    }
}
