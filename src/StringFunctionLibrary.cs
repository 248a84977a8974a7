/*
 * Registers string keywords that each read named arguments from an ActionCall and return their
 * result through TestFunctionReturnValues.Create. The extraction handlers return pieces of the
 * input text. GetLine and CountLines both split the text with SplitLines. The check handlers call
 * ThrowTestError with the field name when a character breaks their rule, and return null once the
 * scan finishes. Argument names and messages are produced by XorCipher.XorTransform calls.
 */
using NorbeRio.SyraDex;

class StringFunctionLibrary : KeywordLibraryBase
{
    public override string Name
    {
        get
        {
            return XorCipher.XorTransform("", 62452);
        }
    }

    /// <summary>
    /// Registers eleven handlers through AddKeyword, each as a name, a second text value and a
    /// method group.
    /// </summary>
    internal override void InitializeKeywords()
    {
        AddKeyword(XorCipher.XorTransform("", 59240), XorCipher.XorTransform("", 63081), SubstringBefore);
        AddKeyword(XorCipher.XorTransform("", 62498), XorCipher.XorTransform("", 63081), SubstringAfterLast);
        AddKeyword(XorCipher.XorTransform("", 60952), XorCipher.XorTransform("", 62879), SubstringRange);
        AddKeyword(XorCipher.XorTransform("", 58324), XorCipher.XorTransform("", 61310), CheckNoUpperCase);
        AddKeyword(XorCipher.XorTransform("", 60774), XorCipher.XorTransform("", 61310), CheckWordsCapitalized);
        AddKeyword(XorCipher.XorTransform("", 58391), XorCipher.XorTransform("", 61310), CheckNoLowerCase);
        AddKeyword(XorCipher.XorTransform("", 61570), XorCipher.XorTransform("", 63388), GetLine);
        AddKeyword(XorCipher.XorTransform("", 59794), XorCipher.XorTransform("", 63562), CountLines);
        AddKeyword(XorCipher.XorTransform("", 57642), XorCipher.XorTransform("", 63562), Trim);
        AddKeyword(XorCipher.XorTransform("", 62542), XorCipher.XorTransform("", 63562), TrimStart);
        AddKeyword(XorCipher.XorTransform("", 58002), XorCipher.XorTransform("", 63562), TrimEnd);
    }

    /// <summary>
    /// Returns the text before the first occurrence of the separator, or the whole text when it is
    /// absent; for example, "a-b-c" with "-" gives "a".
    /// </summary>
    private TestFunctionReturnValues SubstringBefore(ActionCall i)
    {
        string text = i[XorCipher.XorTransform("", 63562)];
        string separator = i[XorCipher.XorTransform("", 59708)];
        int index = text.IndexOf(separator);
        if (index < 0)
        {
            return TestFunctionReturnValues.Create(text);
        }
        return TestFunctionReturnValues.Create(text.Substring(0, index));
    }

    /// <summary>
    /// Skips past the whole separator after its last occurrence, so "a-b-c" with "-" finds index 3
    /// and returns Substring(4), which is "c"; the whole text comes back when the separator is
    /// absent.
    /// </summary>
    private TestFunctionReturnValues SubstringAfterLast(ActionCall i)
    {
        string text = i[XorCipher.XorTransform("", 63562)];
        string separator = i[XorCipher.XorTransform("", 59708)];
        int index = text.LastIndexOf(separator);
        if (index < 0)
        {
            return TestFunctionReturnValues.Create(text);
        }
        return TestFunctionReturnValues.Create(text.Substring(index + separator.Length));
    }

    /// <summary>
    /// Returns the characters from start up to but not including end, where negative values count
    /// back from the end of the text; for example, "abcdef" with start -3 and a blank end becomes
    /// start 3 and end 6, giving "def".
    /// </summary>
    private TestFunctionReturnValues SubstringRange(ActionCall i)
    {
        string text = i[XorCipher.XorTransform("", 63562)];
        int start = i.ArgAsInt(XorCipher.XorTransform("", 62865));
        string endText = i[XorCipher.XorTransform("", 59006)];
        int end;
        // The end argument is parsed only when it has non-whitespace content; otherwise the range
        // runs to the end of the text.
        if (endText != null && !string.IsNullOrEmpty(endText.Trim()))
        {
            end = i.ArgAsInt(XorCipher.XorTransform("", 59006));
        }
        else
        {
            end = text.Length;
        }
        // With length 6, a start of -2 becomes 4, while -8 becomes -2 and is then rejected by the
        // next check.
        if (start < 0)
        {
            start = text.Length + start;
        }
        if (end < 0)
        {
            end = text.Length + end;
        }
        if (start < 0)
        {
            throw new TestException(XorCipher.XorTransform("", 61901));
        }
        if (start >= text.Length)
        {
            throw new TestException(XorCipher.XorTransform("", 61901));
        }
        // Rejecting start equal to end means an accepted range always holds at least one
        // character.
        if (start >= end)
        {
            throw new TestException(XorCipher.XorTransform("", 61901));
        }
        if (end < 0 || end > text.Length)
        {
            throw new TestException(XorCipher.XorTransform("", 62856));
        }
        return TestFunctionReturnValues.Create(text.Substring(start, end - start));
    }

    /// <summary>
    /// Replaces one sequence with another and then splits on '\n'. The result always has at least
    /// one element, so empty text yields one empty line and a trailing '\n' yields an empty last
    /// line.
    /// </summary>
    private string[] SplitLines(string text)
    {
        text = text.Replace(XorCipher.XorTransform("", 59674), XorCipher.XorTransform("", 59775));
        return text.Split('\n');
    }

    private TestFunctionReturnValues GetLine(ActionCall i)
    {
        // The line index is zero-based, so "x\ny" with index 1 returns "y"; any index outside 0 to
        // the line count minus one throws.
        int lineIndex = i.ArgAsInt(XorCipher.XorTransform("", 59555));
        string text = i[XorCipher.XorTransform("", 63562)];
        string[] lines = this.SplitLines(text);
        if (lines == null)
        {
            throw new TestException(XorCipher.XorTransform("", 61319));
        }
        if (lineIndex >= lines.Length)
        {
            throw new TestException(XorCipher.XorTransform("", 61319));
        }
        if (lineIndex < 0)
        {
            throw new TestException(XorCipher.XorTransform("", 61319));
        }
        return TestFunctionReturnValues.Create(lines[lineIndex]);
    }

    private TestFunctionReturnValues CountLines(ActionCall i)
    {
        string input = i[XorCipher.XorTransform("", 63562)];
        string[] lines = this.SplitLines(input);
        // Because Split always returns at least one element, empty input counts as 1 line and
        // "a\n" counts as 2.
        int count = lines == null ? 0 : lines.Length;
        return TestFunctionReturnValues.Create(count.ToString());
    }

    /// <summary>
    /// Trim, TrimStart and TrimEnd remove characters that char.IsWhiteSpace accepts, from both
    /// ends, the start only, or the end only.
    /// </summary>
    private TestFunctionReturnValues Trim(ActionCall i)
    {
        string text = i[XorCipher.XorTransform("", 63562)];
        return TestFunctionReturnValues.Create(text.Trim());
    }

    private TestFunctionReturnValues TrimStart(ActionCall i)
    {
        string text = i[XorCipher.XorTransform("", 63562)];
        return TestFunctionReturnValues.Create(text.TrimStart());
    }

    private TestFunctionReturnValues TrimEnd(ActionCall i)
    {
        string text = i[XorCipher.XorTransform("", 63562)];
        return TestFunctionReturnValues.Create(text.TrimEnd());
    }

    /// <summary>
    /// Only characters for which char.IsUpper is true break this check, so digits, punctuation and
    /// empty text pass.
    /// </summary>
    private TestFunctionReturnValues CheckNoUpperCase(ActionCall i)
    {
        string fieldName = i[XorCipher.XorTransform("", 62776)];
        string text = i[XorCipher.XorTransform("", 63562)];
        for (int index = 0; index < text.Length; index++)
        {
            char c = text[index];
            if (char.IsUpper(c))
            {
                this.ThrowTestError(fieldName, XorCipher.XorTransform("", 60236));
            }
        }
        return null;
    }

    private TestFunctionReturnValues CheckWordsCapitalized(ActionCall i)
    {
        string fieldName = i[XorCipher.XorTransform("", 62776)];
        string text = i[XorCipher.XorTransform("", 63562)];
        // A word start is the beginning of the text or any character after whitespace. Only a
        // lowercase first character fails, so "Hello world" fails at 'w' but "Hello 3rd" passes.
        bool atWordStart = true;
        for (int index = 0; index < text.Length; index++)
        {
            char c = text[index];
            if (char.IsWhiteSpace(c))
            {
                atWordStart = true;
            }
            else if (atWordStart)
            {
                if (char.IsLower(c))
                {
                    this.ThrowTestError(fieldName, XorCipher.XorTransform("", 58932));
                }
                atWordStart = false;
            }
        }
        return null;
    }

    /// <summary>
    /// Mirrors CheckNoUpperCase using char.IsLower, so non-letters and empty text pass.
    /// </summary>
    private TestFunctionReturnValues CheckNoLowerCase(ActionCall i)
    {
        string fieldName = i[XorCipher.XorTransform("", 62776)];
        string text = i[XorCipher.XorTransform("", 63562)];
        for (int index = 0; index < text.Length; index++)
        {
            char c = text[index];
            if (char.IsLower(c))
            {
                this.ThrowTestError(fieldName, XorCipher.XorTransform("", 58170));
            }
        }
        return null;
    }
}
