/*
 * Stores string variables keyed by names passed through CleanVariableName on every read, write and
 * check, so "My Var" and "myvar" address the same entry.
 */
using System;
using System.Collections.Generic;

namespace NorbeRio.SyraDex
{
    public class VariablesTable
    {
        public VariablesTable()
        {
        }

        private Dictionary<String, String> m_Table = new Dictionary<String, String>();

        public string this[string name]
        {
            // Reading a name that was never set throws KeyNotFoundException; use TryGetValue or
            // HasVariable when the variable may be absent.
            get
            {
                name = TestCaseVariable.CleanVariableName(name);
                return m_Table[name];
            }
            set
            {
                name = TestCaseVariable.CleanVariableName(name);
                // Assigning a name that already exists replaces its value.
                m_Table[name] = value; 
            }
        }

        public bool HasVariable(string name)
        {
            name = TestCaseVariable.CleanVariableName(name);
            return m_Table.ContainsKey(name);
        }

        public bool TryGetValue(string name, out string value)
        {
            name = TestCaseVariable.CleanVariableName(name);
            return m_Table.TryGetValue(name, out value);
        }
    }
}
