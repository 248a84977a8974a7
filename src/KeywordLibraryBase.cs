/*
 * Base for keyword libraries: the constructor runs InitializeKeywords, where subclasses register
 * each keyword through AddKeyword, and Keywords exposes that list.
 */
using System;
using System.Collections.Generic;
using NorbeRio.SyraDex;

abstract class KeywordLibraryBase : IKeywordLibrary
{
    public abstract string Name
    {
        get;
    }

    public IEnumerable<CodeDefinedKeywordDefinition> Keywords
    {
        get
        {
            return keywords;
        }
    }

    protected void AddKeyword(string name, string description, Func<ActionCall, TestFunctionReturnValues> function)
    {
        CodeDefinedKeywordDefinition definition = CodeDefinedKeywordDefinition.Create(name, description, function);
        keywords.Add(definition);
    }

    /// <summary>
    /// This field initializer runs before the base constructor body, so the list exists when
    /// InitializeKeywords calls AddKeyword.
    /// </summary>
    List<CodeDefinedKeywordDefinition> keywords = new List<CodeDefinedKeywordDefinition>();

    public KeywordLibraryBase()
    {
        // This runs before any subclass constructor body, so keyword setup cannot rely on state
        // assigned there.
        InitializeKeywords();
    }

    /// <summary>
    /// Always throws; a null or empty message falls back to defaultMessage.
    /// </summary>
    protected void ThrowTestError(string message, string defaultMessage)
    {
        if (string.IsNullOrEmpty(message) == true)
        {
            throw new TestException(defaultMessage);
        }
        else
        {
            throw new TestException(message);
        }
    }

    internal abstract void InitializeKeywords();
}
