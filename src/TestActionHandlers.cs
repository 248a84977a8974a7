/*
 * Registers a library of test keywords, each pairing a name with a handler that receives an
 * ActionCall, reads named arguments from it, and then returns a value, returns null, or throws
 * TestException to fail the step. Assertions compare strings ordinally, compare numbers after
 * rounding, or test a regular expression. Their failure text follows one pattern: a default text
 * when no message is given, the message plus the values when details are requested, and otherwise
 * the message alone. Control keywords do not loop themselves. Sleep suspends processing with a
 * tick deadline, and the repeat and conditional keywords schedule further keyword actions through
 * the ActionCall's TestCaseProcessor with ExecuteActionNext, carrying their remaining state in the
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NorbeRio.SyraDex;

/// <summary>
/// Keyword library exposed under the name returned by Name; its handlers are private, so callers
/// reach them only through the delegates passed to AddKeyword.
/// </summary>
class TestActionHandlers : KeywordLibraryBase {

    public override String Name => "Standard";

    /// <summary>
    /// Builds the keyword table: each AddKeyword call pairs a name and a second string, mostly
    /// produced by XorCipher.XorTransform, with its handler delegate. __timedRepeat, __sleep and
    /// __repeat schedule follow-up actions by name using the same XorTransform arguments as their
    /// registrations here, so a change to one of those keys must be made in both places.
    /// </summary>
    internal override void InitializeKeywords() {
        AddKeyword(XorCipher.XorTransform("", 61782), XorCipher.XorTransform("", 60419), __concatenate);
        AddKeyword(XorCipher.XorTransform("", 60943), XorCipher.XorTransform("", 57734), __noOpFirst);
        AddKeyword(XorCipher.XorTransform("", 57620), XorCipher.XorTransform("", 58171), __throw);
        AddKeyword(XorCipher.XorTransform("", 59411), XorCipher.XorTransform("", 59182), __noOpSecond);
        AddKeyword(XorCipher.XorTransform("", 63039), XorCipher.XorTransform("", 60124), __noOpThird);
        AddKeyword(XorCipher.XorTransform("", 57880), "", __noOpFourth);
        AddKeyword(XorCipher.XorTransform("", 59819), XorCipher.XorTransform("", 62972), __noOpFifth);
        AddKeyword(XorCipher.XorTransform("", 60894), XorCipher.XorTransform("", 61178), __noOpSixth);
        AddKeyword(XorCipher.XorTransform("", 63441), XorCipher.XorTransform("", 61929), __noOpSeventh);
        AddKeyword(XorCipher.XorTransform("", 60535), XorCipher.XorTransform("", 62972), __noOpEighth);
        // This second string is the same literal that __repositoryFiles reads as its argument
        // name.
        AddKeyword(XorCipher.XorTransform("", 62110), "PathToBePrepended", __repositoryFiles);
        AddKeyword(XorCipher.XorTransform("", 60718), XorCipher.XorTransform("", 61107), __noOpNinth);
        AddKeyword(XorCipher.XorTransform("", 58703), XorCipher.XorTransform("", 62540), __assertEmpty);
        // This entry and the one for __assertEqual take the same second string, as do the two
        // not-equal entries; each alias handler forwards the whole call unchanged.
        AddKeyword(XorCipher.XorTransform("", 60195), XorCipher.XorTransform("", 63090), __assertEqualAlias);
        AddKeyword(XorCipher.XorTransform("", 61223), XorCipher.XorTransform("", 57386), __noOpTenth);
        AddKeyword(XorCipher.XorTransform("", 61839), XorCipher.XorTransform("", 60240), __assertNumbersEqual);
        AddKeyword(XorCipher.XorTransform("", 61011), XorCipher.XorTransform("", 63090), __assertEqual);
        AddKeyword(XorCipher.XorTransform("", 61690), XorCipher.XorTransform("", 60026), __assertTrue);
        AddKeyword(XorCipher.XorTransform("", 62255), XorCipher.XorTransform("", 63589), __noOpEleventh);
        AddKeyword(XorCipher.XorTransform("", 57895), XorCipher.XorTransform("", 62412), __noOpTwelfth);
        AddKeyword(XorCipher.XorTransform("", 59119), XorCipher.XorTransform("", 62412), __match);
        AddKeyword(XorCipher.XorTransform("", 59989), XorCipher.XorTransform("", 62540), __assertNotEmpty);
        AddKeyword(XorCipher.XorTransform("", 59263), XorCipher.XorTransform("", 63090), __notEqualAlias);
        AddKeyword(XorCipher.XorTransform("", 60761), XorCipher.XorTransform("", 57386), __noOpThirteenth);
        AddKeyword(XorCipher.XorTransform("", 62430), XorCipher.XorTransform("", 60240), __noOpFourteenth);
        AddKeyword(XorCipher.XorTransform("", 63655), XorCipher.XorTransform("", 63090), __notEqual);
        AddKeyword(XorCipher.XorTransform("", 57478), XorCipher.XorTransform("", 63589), __noOpFifteenth);
        AddKeyword(XorCipher.XorTransform("", 63584), XorCipher.XorTransform("", 62412), __noOpSixteenth);
        AddKeyword(XorCipher.XorTransform("", 58894), XorCipher.XorTransform("", 62412), __assertNotMatch);
        AddKeyword(XorCipher.XorTransform("", 58756), XorCipher.XorTransform("", 59133), __sleep);
        AddKeyword(XorCipher.XorTransform("", 58240), XorCipher.XorTransform("", 57364), __timedRepeat);
        AddKeyword(XorCipher.XorTransform("", 62062), XorCipher.XorTransform("", 62410), __runOnlyIf);
        AddKeyword(XorCipher.XorTransform("", 60841), XorCipher.XorTransform("", 62410), __runOnlyIfNot);
        AddKeyword(XorCipher.XorTransform("", 61508), XorCipher.XorTransform("", 59193), __repeat);
        AddKeyword(XorCipher.XorTransform("", 58542), XorCipher.XorTransform("", 61953), __readArguments);
    }

    /// <summary>
    /// Joins the three arguments in order with no separator; for example "a", "b" and "c" give
    /// "abc".
    /// </summary>
    private TestFunctionReturnValues __concatenate(ActionCall i)
    {
        string first = i[XorCipher.XorTransform("", 61392)];
        string second = i[XorCipher.XorTransform("", 60142)];
        string third = i[XorCipher.XorTransform("", 59708)];
        return TestFunctionReturnValues.Create(first + second + third);
    }

    /// <summary>
    /// Accepts the call and returns null, so the step produces no value; every other handler with
    /// this one-line body behaves the same way.
    /// </summary>
    private TestFunctionReturnValues __noOpFirst(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __throw(ActionCall i)
    {
        // Fails the step unconditionally, using the Message argument as the exception text.
        throw new TestException(i["Message"]);
    }

    private TestFunctionReturnValues __noOpSecond(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __noOpThird(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __noOpFourth(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __noOpFifth(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __noOpSixth(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __noOpSeventh(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __noOpEighth(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __repositoryFiles(ActionCall i) {
        // Returns the PathToBePrepended argument unchanged as the step's value.
        return TestFunctionReturnValues.Create(i["PathToBePrepended"]);
    }

    private TestFunctionReturnValues __noOpNinth(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __assertEmpty(ActionCall i)
    {
        string value = i[XorCipher.XorTransform("", 63131)];
        string message = i["Message"];
        // Trim makes a whitespace-only value count as empty, so "  " passes while " x " fails.
        if (value.Trim().Length > 0)
        {
            ThrowTestError(message, String.Format(XorCipher.XorTransform("", 63440), value));
        }
        return null;
    }

    private TestFunctionReturnValues __assertEqualAlias(ActionCall i)
    {
        // Forwards the same ActionCall, so arguments and failure messages are exactly those of
        // __assertEqual.
        return __assertEqual(i);
    }

    private TestFunctionReturnValues __noOpTenth(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __assertNumbersEqual(ActionCall i)
    {
        // Both values are read as doubles, and precision is the number of decimal places used in
        // the second comparison.
        double val1 = i.ArgAsDouble("Value1");
        double val2 = i.ArgAsDouble("Value2");
        string message = i["Message"];
        bool appendDetails = i.ArgAsBool(XorCipher.XorTransform("", 58827));
        int precision = i.ArgAsInt(XorCipher.XorTransform("", 59222));

        // Exact equality is tried first; NaN never passes either check, since NaN is unequal to
        // itself even after Math.Round.
        if (val1 == val2)
        {
            return null;
        }
        // Math.Round rounds midpoints to even by default and throws ArgumentOutOfRangeException
        // for a precision outside 0 to 15. With precision 2, 1.234 and 1.236 become 1.23 and 1.24
        // and fail; with precision 1 both become 1.2 and pass.
        if (Math.Round(val1, precision) == Math.Round(val2, precision))
        {
            return null;
        }
        // With no message, a default text built from both values is thrown. With appendDetails
        // true, the message is formatted together with both values. Otherwise the message alone is
        // used.
        if (String.IsNullOrEmpty(message))
        {
            throw new TestException(String.Format(XorCipher.XorTransform("", 62193), val1, val2));
        }
        if (appendDetails)
        {
            throw new TestException(String.Format(XorCipher.XorTransform("", 59969), message, val1, val2));
        }
        throw new TestException(message);
    }

    private TestFunctionReturnValues __assertEqual(ActionCall i)
    {
        string value1 = i["Value1"];
        string value2 = i["Value2"];
        string message = i["Message"];
        bool appendDetails = i.ArgAsBool(XorCipher.XorTransform("", 58827));

        // String == compares ordinally and case-sensitively, so "A" and "a" differ, while two null
        // values count as equal.
        if (value1 == value2)
        {
            return null;
        }
        if (String.IsNullOrEmpty(message))
        {
            throw new TestException(String.Format(XorCipher.XorTransform("", 62193), value1, value2));
        }
        if (appendDetails)
        {
            throw new TestException(String.Format(XorCipher.XorTransform("", 59969), message, value1, value2));
        }
        throw new TestException(message);
    }

    private TestFunctionReturnValues __assertTrue(ActionCall i)
    {
        // Only a true value passes; otherwise the message and a formatted detail are handed to
        // ThrowTestError.
        bool value = i.ArgAsBool(XorCipher.XorTransform("", 59123));
        string message = i["Message"];
        if (value)
        {
            return null;
        }
        ThrowTestError(message, String.Format(XorCipher.XorTransform("", 59221), value ? XorCipher.XorTransform("", 61962) : XorCipher.XorTransform("", 63138)));
        return null;
    }

    private TestFunctionReturnValues __noOpEleventh(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __noOpTwelfth(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __match(ActionCall i)
    {
        string matchedString = i["Value"];
        string matchValue = i["Pattern"];
        string message = i["Message"];
        bool appendDetails = i.ArgAsBool(XorCipher.XorTransform("", 58827));

        // Regex.Match returns the first match found anywhere in the value, because the pattern is
        // not anchored. An invalid pattern makes it throw ArgumentException, and null input or a
        // null pattern throws ArgumentNullException.
        Match result = Regex.Match(matchedString, matchValue, RegexOptions.CultureInvariant);
        if (result.Success)
        {
            // On success, the matched substring rather than the whole value becomes the step's
            // value; for value "id=42" and pattern "\d+" it is "42".
            return TestFunctionReturnValues.Create(result.Value);
        }
        if (String.IsNullOrEmpty(message))
        {
            throw new TestException(String.Format(XorCipher.XorTransform("", 59158), matchValue, matchedString));
        }
        if (appendDetails)
        {
            throw new TestException(String.Format(XorCipher.XorTransform("", 58523), message, matchValue, matchedString));
        }
        throw new TestException(message);
    }

    private TestFunctionReturnValues __assertNotEmpty(ActionCall i)
    {
        string value = i[XorCipher.XorTransform("", 63131)];
        string message = i["Message"];
        // Mirror of __assertEmpty: here a value that trims to nothing is the failure case.
        if (value.Trim().Length == 0)
        {
            ThrowTestError(message, String.Format(XorCipher.XorTransform("", 60781), value));
        }
        return null;
    }

    private TestFunctionReturnValues __notEqualAlias(ActionCall i)
    {
        // Forwards the same ActionCall to __notEqual unchanged.
        return __notEqual(i);
    }

    private TestFunctionReturnValues __noOpThirteenth(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __noOpFourteenth(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __notEqual(ActionCall i)
    {
        string value1 = i["Value1"];
        string value2 = i["Value2"];
        string message = i["Message"];
        bool appendDetails = i.ArgAsBool(XorCipher.XorTransform("", 58827));

        // Passes whenever the ordinal comparison finds any difference, including when only one of
        // the two values is null.
        if (value1 != value2)
        {
            return null;
        }
        if (String.IsNullOrEmpty(message))
        {
            throw new TestException(String.Format("The first value {0}, was equal to the second value {1}", value1, value2));
        }
        if (appendDetails)
        {
            throw new TestException(String.Format(XorCipher.XorTransform("", 58211), message, value1, value2));
        }
        throw new TestException(message);
    }

    private TestFunctionReturnValues __noOpFifteenth(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __noOpSixteenth(ActionCall i)
    {
        return null;
    }

    private TestFunctionReturnValues __assertNotMatch(ActionCall i)
    {
        string matchedString = i["Value"];
        string matchValue = i["Pattern"];
        string message = i["Message"];
        bool appendDetails = i.ArgAsBool(XorCipher.XorTransform("", 58827));

        // Same search as __match with the outcome inverted: a match anywhere in the value fails
        // the step, and success returns no value.
        Match result = Regex.Match(matchedString, matchValue, RegexOptions.CultureInvariant);
        if (!result.Success)
        {
            return null;
        }
        if (String.IsNullOrEmpty(message))
        {
            throw new TestException(String.Format(XorCipher.XorTransform("", 62665), matchValue, matchedString));
        }
        if (appendDetails)
        {
            throw new TestException(String.Format(XorCipher.XorTransform("", 60066), message, matchValue, matchedString));
        }
        throw new TestException(message);
    }

    private TestFunctionReturnValues __sleep(ActionCall i) {
        // A ContinuationValue of type int is taken as the tick deadline of an earlier call; any
        // other value, or none, starts a new wait.
        var pauseForMilliSeconds = i.ContinuationValue as Int32?;
        if (pauseForMilliSeconds != null) {
            // Subtracting before comparing keeps the test correct across Environment.TickCount
            // wrap-around in an unchecked context. Example: with deadline 11500, a call at tick
            // 11000 gives -500 and suspends again, while a call at 11600 gives 100 and finishes.
            if (Environment.TickCount - pauseForMilliSeconds >= 0) {
                return null;
            }
        }
        else {
            TimeSpan waitTime = TestHelpers.TimeSpanFromString(i["Sleep"]);
            // A zero wait finishes at once without suspending.
            if (waitTime.TotalMilliseconds == 0) {
                return null;
            }

            // The deadline is the current tick plus the wait, with fractional milliseconds
            // truncated by the cast; 1500 ms at tick 10000 gives 11500.
            pauseForMilliSeconds = Environment.TickCount + (Int32)waitTime.TotalMilliseconds;
        }
        // Reached both for a new wait and for one still in progress, so the same deadline is
        // signalled again until it passes.
        return TestFunctionReturnValues.SignalSuspendActionProcessing(pauseForMilliSeconds);
    }

    private TestFunctionReturnValues __timedRepeat(ActionCall i)
    {
        TimeSpan duration = TestHelpers.TimeSpanFromString(i[XorCipher.XorTransform("", 62773)]);
        TimeSpan pause = TestHelpers.TimeSpanFromString(i[XorCipher.XorTransform("", 61167)]);
        string actionName = i[XorCipher.XorTransform("", 57370)];
        List<string> varArgs = i.VariableArgs;

        // Stop condition: the chain ends once the remaining time is zero or negative.
        if (duration <= TimeSpan.Zero)
        {
            return null;
        }
        // Only the pause is deducted, not the action's own run time. With duration 10 s and pause
        // 3 s, the scheduled repeats carry 7, 4, 1 and then -2 seconds, so the action is scheduled
        // four times in all.
        TimeSpan timeLeft = duration - pause;

        TestAction repeatAction = TestAction.Create(XorCipher.XorTransform("", 58240), TestAction.ActionTypes.Keyword);
        // Remaining time and pause are passed on as TotalSeconds strings, followed by the action
        // name and the variable arguments, so the next repeat reads the same layout.
        repeatAction.Arguments = TestActionArgs.Create(new string[] { timeLeft.TotalSeconds.ToString(), pause.TotalSeconds.ToString(), actionName }.Concat(varArgs).ToArray());
        // The three ExecuteActionNext calls are made in the order repeat, pause, action; the order
        // in which they run depends on how the processor places actions scheduled next.
        i.TestCaseProcessor.ExecuteActionNext(repeatAction);

        TestAction pauseAction = TestAction.Create(XorCipher.XorTransform("", 58756), TestAction.ActionTypes.Keyword);
        pauseAction.Arguments = TestActionArgs.Create(new string[] { pause.TotalSeconds.ToString() });
        i.TestCaseProcessor.ExecuteActionNext(pauseAction);

        TestAction action = TestAction.Create(actionName, TestAction.ActionTypes.Keyword);
        action.Arguments = TestActionArgs.Create(varArgs.ToArray());
        i.TestCaseProcessor.ExecuteActionNext(action);
        return null;
    }

    private TestFunctionReturnValues __repeat(ActionCall i)
    {
        int count = i.ArgAsInt(XorCipher.XorTransform("", 60690));
        string actionName = i[XorCipher.XorTransform("", 57370)];
        List<string> varArgs = i.VariableArgs;

        if (count <= 0)
        {
            return null;
        }
        // The count is decremented before scheduling, so the chain ends at zero. A count of 3
        // schedules repeats carrying 2, 1 and 0, and the action is scheduled three times; a count
        // of 0 or less schedules nothing.
        count--;

        TestAction repeatAction = TestAction.Create(XorCipher.XorTransform("", 61508), TestAction.ActionTypes.Keyword);
        // Uses the same keyword name as the __repeat registration, followed by the decremented
        // count, the original action name and the variable arguments.
        repeatAction.Arguments = TestActionArgs.Create(new string[] { count.ToString(), actionName }.Concat(varArgs).ToArray());
        i.TestCaseProcessor.ExecuteActionNext(repeatAction);

        TestAction action = TestAction.Create(actionName, TestAction.ActionTypes.Keyword);
        action.Arguments = TestActionArgs.Create(varArgs.ToArray());
        i.TestCaseProcessor.ExecuteActionNext(action);
        return null;
    }

    private TestFunctionReturnValues __readArguments(ActionCall i)
    {
        // Reads three named arguments from the call and returns null, giving the step no value.
        string first = i[XorCipher.XorTransform("", 59419)];
        string second = i[XorCipher.XorTransform("", 60562)];
        string third = i[XorCipher.XorTransform("", 57695)];
        return null;
    }

    private TestFunctionReturnValues __runOnlyIf(ActionCall i)
    {
        // Reads the condition, the action name and six fixed argument slots; all six slots are
        // forwarded as one array to RunActionIf.
        bool condition = i.ArgAsBool(XorCipher.XorTransform("", 59123));
        string actionName = i[XorCipher.XorTransform("", 57370)];
        string arg1 = i[XorCipher.XorTransform("", 63465)];
        string arg2 = i[XorCipher.XorTransform("", 62801)];
        string arg3 = i[XorCipher.XorTransform("", 57981)];
        string arg4 = i[XorCipher.XorTransform("", 63233)];
        string arg5 = i[XorCipher.XorTransform("", 58067)];
        string arg6 = i[XorCipher.XorTransform("", 60545)];
        return RunActionIf(i, condition, actionName, new string[] { arg1, arg2, arg3, arg4, arg5, arg6 });
    }

    private TestFunctionReturnValues __runOnlyIfNot(ActionCall i)
    {
        bool condition = i.ArgAsBool(XorCipher.XorTransform("", 59123));
        string actionName = i[XorCipher.XorTransform("", 57370)];
        string arg1 = i[XorCipher.XorTransform("", 63465)];
        string arg2 = i[XorCipher.XorTransform("", 62801)];
        string arg3 = i[XorCipher.XorTransform("", 57981)];
        string arg4 = i[XorCipher.XorTransform("", 63233)];
        string arg5 = i[XorCipher.XorTransform("", 58067)];
        string arg6 = i[XorCipher.XorTransform("", 60545)];
        // Differs from __runOnlyIf only in negating the condition before delegating.
        return RunActionIf(i, !condition, actionName, new string[] { arg1, arg2, arg3, arg4, arg5, arg6 });
    }

    private TestFunctionReturnValues RunActionIf(ActionCall i, bool condition, string actionName, string[] arguments)
    {
        // A false condition returns null and schedules nothing.
        if (!condition)
        {
            return null;
        }

        TestAction action = TestAction.Create(actionName, TestAction.ActionTypes.Keyword);
        action.Arguments = TestActionArgs.Create(arguments);
        // The named action is handed to ExecuteActionNext, and this handler returns null with no
        // value of its own.
        i.TestCaseProcessor.ExecuteActionNext(action);
        return null;
    }
}
