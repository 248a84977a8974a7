using System;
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

    internal override void InitializeKeywords()
    {
        AddKeyword(XorCipher.XorTransform("", 59240), XorCipher.XorTransform("", 63081), new Func<ActionCall, TestFunctionReturnValues>(SubstringBefore));
        AddKeyword(XorCipher.XorTransform("", 62498), XorCipher.XorTransform("", 63081), new Func<ActionCall, TestFunctionReturnValues>(SubstringAfterLast));
        AddKeyword(XorCipher.XorTransform("", 60952), XorCipher.XorTransform("", 62879), new Func<ActionCall, TestFunctionReturnValues>(SubstringRange));
        AddKeyword(XorCipher.XorTransform("", 58324), XorCipher.XorTransform("", 61310), new Func<ActionCall, TestFunctionReturnValues>(CheckNoUpperCase));
        AddKeyword(XorCipher.XorTransform("", 60774), XorCipher.XorTransform("", 61310), new Func<ActionCall, TestFunctionReturnValues>(CheckWordsCapitalized));
        AddKeyword(XorCipher.XorTransform("", 58391), XorCipher.XorTransform("", 61310), new Func<ActionCall, TestFunctionReturnValues>(CheckNoLowerCase));
        AddKeyword(XorCipher.XorTransform("", 61570), XorCipher.XorTransform("", 63388), new Func<ActionCall, TestFunctionReturnValues>(GetLine));
        AddKeyword(XorCipher.XorTransform("", 59794), XorCipher.XorTransform("", 63562), new Func<ActionCall, TestFunctionReturnValues>(CountLines));
        AddKeyword(XorCipher.XorTransform("", 57642), XorCipher.XorTransform("", 63562), new Func<ActionCall, TestFunctionReturnValues>(Trim));
        AddKeyword(XorCipher.XorTransform("", 62542), XorCipher.XorTransform("", 63562), new Func<ActionCall, TestFunctionReturnValues>(TrimStart));
        AddKeyword(XorCipher.XorTransform("", 58002), XorCipher.XorTransform("", 63562), new Func<ActionCall, TestFunctionReturnValues>(TrimEnd));
    }

    private TestFunctionReturnValues SubstringBefore(ActionCall i)
    {
        string text = i[XorCipher.XorTransform("", 63562)];
        string s = i[XorCipher.XorTransform("", 59708)];
        int valueOf = text.IndexOf(s);
        if (valueOf < 0)
        {
            return TestFunctionReturnValues.Create(new string[]
            {
                text
            });
        }
        return TestFunctionReturnValues.Create(new string[]
        {
            text.Substring(0, valueOf)
        });
    }

    private TestFunctionReturnValues SubstringAfterLast(ActionCall i)
    {
        string text = i[XorCipher.XorTransform("", 63562)];
        string s = i[XorCipher.XorTransform("", 59708)];
        int valueOf = text.LastIndexOf(s);
        if (valueOf < 0)
        {
            return TestFunctionReturnValues.Create(new string[]
            {
                text
            });
        }
        return TestFunctionReturnValues.Create(new string[]
        {
            text.Substring(valueOf + s.Length)
        });
    }

    private TestFunctionReturnValues SubstringRange(ActionCall i)
    {
        string s = i[XorCipher.XorTransform("", 63562)];
        int num = i.ArgAsInt(XorCipher.XorTransform("", 62865));
        string text = i[XorCipher.XorTransform("", 59006)];
        int num2;
        if (text != null && !string.IsNullOrEmpty(text.Trim()))
        {
            num2 = i.ArgAsInt(XorCipher.XorTransform("", 59006));
        }
        else
        {
            num2 = s.Length;
        }
        if (num < 0)
        {
            num = s.Length + num;
        }
        if (num2 < 0)
        {
            num2 = s.Length + num2;
        }
        if (num < 0)
        {
            throw new TestException(XorCipher.XorTransform("", 61901));
        }
        if (num >= s.Length)
        {
            throw new TestException(XorCipher.XorTransform("", 61901));
        }
        if (num >= num2)
        {
            throw new TestException(XorCipher.XorTransform("", 61901));
        }
        if (num2 < 0 || num2 > s.Length)
        {
            throw new TestException(XorCipher.XorTransform("", 62856));
        }
        return TestFunctionReturnValues.Create(new string[]
        {
            s.Substring(num, num2 - num)
        });
    }

    private string[] SplitLines(string text)
    {
        text = text.Replace(XorCipher.XorTransform("", 59674), XorCipher.XorTransform("", 59775));
        string str = text;
        char[] separator = new char[]
        {
            '\n'
        };
        return str.Split(separator);
    }

    private TestFunctionReturnValues GetLine(ActionCall i)
    {
        int num = i.ArgAsInt(XorCipher.XorTransform("", 59555));
        string text = i[XorCipher.XorTransform("", 63562)];
        string[] array = this.SplitLines(text);
        if (array == null)
        {
            throw new TestException(XorCipher.XorTransform("", 61319));
        }
        if (num >= array.Length)
        {
            throw new TestException(XorCipher.XorTransform("", 61319));
        }
        if (num < 0)
        {
            throw new TestException(XorCipher.XorTransform("", 61319));
        }
        return TestFunctionReturnValues.Create(new string[]
        {
            array[num]
        });
    }

    private TestFunctionReturnValues CountLines(ActionCall i)
    {
        string input = i[XorCipher.XorTransform("", 63562)];
        string[] array = this.SplitLines(input);
        int num = array == null ? 0 : array.Length;
        return TestFunctionReturnValues.Create(new string[]
        {
            num.ToString()
        });
    }

    private TestFunctionReturnValues Trim(ActionCall i)
    {
        string[] array = new string[1];
        string text = i[XorCipher.XorTransform("", 63562)];
        array[0] = text.Trim();
        return TestFunctionReturnValues.Create(array);
    }

    private TestFunctionReturnValues TrimStart(ActionCall i)
    {
        string[] array = new string[1];
        string text = i[XorCipher.XorTransform("", 63562)];
        array[0] = text.TrimStart(new char[0]);
        return TestFunctionReturnValues.Create(array);
    }

    private TestFunctionReturnValues TrimEnd(ActionCall i)
    {
        string[] array = new string[1];
        string text = i[XorCipher.XorTransform("", 63562)];
        array[0] = text.TrimEnd(new char[0]);
        return TestFunctionReturnValues.Create(array);
    }

    private TestFunctionReturnValues CheckNoUpperCase(ActionCall i)
    {
        string fieldName = i[XorCipher.XorTransform("", 62776)];
        string text = i[XorCipher.XorTransform("", 63562)];
        for (int i2 = 0; i2 < text.Length; i2++)
        {
            char c = text[i2];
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
        bool flag = true;
        for (int i2 = 0; i2 < text.Length; i2++)
        {
            char c = text[i2];
            if (char.IsWhiteSpace(c))
            {
                flag = true;
            }
            else if (flag)
            {
                if (char.IsLower(c))
                {
                    this.ThrowTestError(fieldName, XorCipher.XorTransform("", 58932));
                }
                flag = false;
            }
        }
        return null;
    }

    private TestFunctionReturnValues CheckNoLowerCase(ActionCall i)
    {
        string fieldName = i[XorCipher.XorTransform("", 62776)];
        string text = i[XorCipher.XorTransform("", 63562)];
        for (int i2 = 0; i2 < text.Length; i2++)
        {
            char c = text[i2];
            if (char.IsLower(c))
            {
                this.ThrowTestError(fieldName, XorCipher.XorTransform("", 58170));
            }
        }
        return null;
    }
}
