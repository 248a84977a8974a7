/*
 * Normalizes variable names so lookups ignore case and punctuation: CleanVariableName lowercases
 * the name, then strips every character outside a-z, A-Z, digits and underscore, so "${My Var-1}"
 * becomes "myvar1".
 */
using System;
using System.Text.RegularExpressions;

namespace NorbeRio.SyraDex
{
    public class TestCaseVariable
    {
        public string Name;
        public string Value;

        public TestCaseVariable(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public static string CleanVariableName(string name)
        {
            string cleanName = name.ToLower();

            // remove all non alphanumeric characters from the name
            cleanName = Regex.Replace(cleanName, @"[^a-zA-Z_0-9]", "");

            return cleanName;
        }
    }
}
