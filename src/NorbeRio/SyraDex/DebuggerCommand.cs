/*
 * Holds a debugger command as a command word plus an argument list and converts it to and from
 * text. ToString gives a readable form that wraps arguments containing spaces or single quotes in
 * single quotes. ToEscapeSequence percent-encodes each argument so that it stays one
 * space-separated word, and CreateFromEscapedData unescapes those words again. CreateFromLine
 * splits free text with a regex. The constructor is private, so instances come only from the
 * static factories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace NorbeRio.SyraDex
{
    public class DebuggerCommand
    {
        public const string CommandContinue = "CONTINUE";
        public const string CommandPause = "PAUSE";
        public const string CommandAllTestsCompleted = "STOP";

        public string Command { get; private set; }

        public List<string> Args { get; private set; }
        public override string ToString()
        {
            // An empty command gives an empty string even when arguments exist.
            if (Command.Length == 0)
                return string.Empty;
            StringBuilder b = new StringBuilder();
            b.Append(Command);

            if (Args.Count > 0)
            {
                for(int i =0; i<Args.Count; i++)
                {
                    b.Append(' ');
                    // An argument is quoted when it contains a space or a single quote, so a b is
                    // written as 'a b'.
                    bool needsQuote = Args[i].Contains(' ') || Args[i].Contains('\'');
                    if (needsQuote)
                    {
                        b.Append('\'');
                    }
                    b.Append(Args[i].Replace(XorCipher.XorTransform("", 58441), XorCipher.XorTransform("", 63118)));
                    if (needsQuote)
                    {
                        b.Append('\'');
                    }
                }
            }
            return b.ToString();
        }

        public string ToEscapeSequence()
        {
            if (Command.Length == 0)
                return string.Empty;
            StringBuilder b = new StringBuilder();

            b.Append(Command);
            for(int i =0; i<Args.Count; i++)
            {
                b.Append(' ');
                // EscapeDataString encodes a space as %20, so "a b" becomes the single word a%20b,
                // which CreateFromEscapedData can split back apart.
                b.Append(Uri.EscapeDataString(Args[i]));
            }
            return b.ToString();
        }

        private DebuggerCommand(string command, List<string> args)
        {
            this.Command = command;
            this.Args = args;
        }

        public static DebuggerCommand CreateFromEscapedData(string input)
        {
            String[] words = input?.Split(' ');
            if (words == null) return null;
            if (words.Length == 0) return null;
            // If the first word is blank, for example because the input starts with a space, the
            // result is null.
            if (words[0].Trim().Length == 0) return null;
            string[] argvals = TestHelpers.RangeSubset(words, 1);

            // Each argument word is unescaped, so a%20b becomes "a b" again.
            List<string> args = new List<string>(from i in argvals
                                                 select Uri.UnescapeDataString(i));

            return new DebuggerCommand(words[0], args);
        }

        public static DebuggerCommand CreateFromLine(string input)
        {
            input = input.Trim();
            List<string> args = new List<string>();
            string command = null;
            foreach (Match match in Regex.Matches(input, XorCipher.XorTransform("", 60849)))
            {
                // Regex matches are trimmed and blank ones skipped. The first non-blank match
                // becomes the command, and the rest become arguments in order.
                String text = match.Value.Trim();
                if (text.Length == 0)
                    continue;

                if ( command == null )
                {
                    command = text;
                    continue;
                }

                args.Add( text );
            }

            // Input with no non-blank match gives null rather than an empty command.
            if (command == null)
                return null;

            return new DebuggerCommand(command, args);
        }

        /// <summary>
        /// Builds a command with exactly one argument, kept as given.
        /// </summary>
        public static DebuggerCommand Create(string command, string arg1)
        {
            List<string> args = new List<string>();
            args.Add(arg1);
            return new DebuggerCommand(command, args);
        }
    }
}
