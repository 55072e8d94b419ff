/*
 * Turns RS274 program text into structured lines in two stages. Normalize separates a raw line
 * into an upper-case command without white space and its comment text. TryReadOHeader inspects
 * only the O word and evaluates nothing. Read parses a normalized command into an Rs274Line,
 * evaluating numbers, parameters, expressions and functions through the parameter source as it
 * goes. All the private readers share the cursor text_ and pos_ and descend recursively from
 * ReadRealValue, so one Read call must finish before the next begins.
 */
namespace Solsarel.Cnc.Nc.Rs274
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using Solsarel.Cnc.Interp;

    /// <summary>
    /// Reads RS274 lines: splits off comments, and reads a normalized command into its words,
    /// evaluating numbers, parameters, expressions and functions as it goes.
    /// </summary>
    internal class Rs274LineReader
    {
        /// <summary>
        /// Used by EQ, NE and the negative-base check in "**"; the whole-number checks for G, M and
        /// parameter numbers repeat the same 0.0001 as a literal.
        /// </summary>
        private const double TOLERANCE_EQUAL = 0.0001;

        /// <summary>
        /// TryReadOHeader takes the first entry that matches at the position after the name, so
        /// ELSEIF must stay ahead of ELSE, which is a prefix of it.
        /// </summary>
        private static readonly (string Text, NcInterpOCode Code)[] OKeywords =
        {
            ("ENDSUB", NcInterpOCode.EndSub),
            ("ENDWHILE", NcInterpOCode.EndWhile),
            ("ENDREPEAT", NcInterpOCode.EndRepeat),
            ("ENDIF", NcInterpOCode.EndIf),
            ("ELSEIF", NcInterpOCode.ElseIf),
            ("ELSE", NcInterpOCode.Else),
            ("SUB", NcInterpOCode.Sub),
            ("CALL", NcInterpOCode.Call),
            ("DO", NcInterpOCode.Do),
            ("WHILE", NcInterpOCode.While),
            ("IF", NcInterpOCode.If),
            ("BREAK", NcInterpOCode.Break),
            ("CONTINUE", NcInterpOCode.Continue),
            ("REPEAT", NcInterpOCode.Repeat),
            ("RETURN", NcInterpOCode.Return),
        };

        /// <summary>
        /// Binary operators with their precedence (higher binds tighter); longer spellings first so
        /// that "**" is not read as "*".
        /// </summary>
        private static readonly (string Text, int Precedence)[] Operators =
        {
            ("**", 5),
            ("*", 4), ("/", 4), ("MOD", 4),
            ("+", 3), ("-", 3),
            ("EQ", 2), ("NE", 2), ("GT", 2), ("GE", 2), ("LT", 2), ("LE", 2),
            ("AND", 1), ("OR", 1), ("XOR", 1),
        };

        /// <summary>
        /// ReadWord compares ten times the written G value against these, so each enum value is the
        /// code in tenths, e.g. G1 is looked up as 10.
        /// </summary>
        private static readonly HashSet<int> KnownGCodes = new HashSet<int>((int[])Enum.GetValues(typeof(GCode)));

        private readonly IRs274ParameterSource parameters_;
        /// <summary>
        /// text_ and pos_ are reset by every Read call; Peek returns '\0' past the end, so scanning
        /// loops stop at the end without their own bounds checks.
        /// </summary>
        private string text_;
        private int pos_;

        public Rs274LineReader(IRs274ParameterSource parameters)
        {
            this.parameters_ = parameters ?? throw new ArgumentNullException(nameof(parameters));
        }

        /// <summary>
        /// Splits a raw line into its command, upper case without white space, and the text of its
        /// comments: parenthesized ones joined by a space, and a ';' comment to the end of the line.
        /// </summary>
        public static NcNormalizedLine Normalize(string rawLine)
        {
            var command = new StringBuilder();
            var comment = new StringBuilder();
            // Inside a comment, a further '(' is kept as text and the first ')' closes it, so
            // comments do not nest.
            bool inComment = false;
            var current = new StringBuilder();
            string line = rawLine ?? string.Empty;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (inComment)
                {
                    if (c == ')')
                    {
                        inComment = false;
                        AppendComment(comment, current.ToString());
                        current.Clear();
                    }
                    else
                    {
                        current.Append(c);
                    }

                    continue;
                }

                // A ')' outside a comment is not handled here; it stays in the command, and Read
                // later rejects it as a bad character.
                if (c == '(')
                {
                    inComment = true;
                }
                else if (c == ';')
                {
                    // Everything after ';' becomes comment text, including any parentheses, and
                    // the scan ends.
                    AppendComment(comment, line.Substring(i + 1));
                    break;
                }
                else if (!char.IsWhiteSpace(c))
                {
                    // White space is dropped anywhere, so "g 0 1" becomes "G01" and word letters
                    // need no separators.
                    command.Append(char.ToUpperInvariant(c));
                }
            }

            // A comment still open at the end of the line is kept as if it had been closed.
            if (inComment)
            {
                AppendComment(comment, current.ToString());
            }

            // The comment is null rather than empty when the line has no non-blank comment.
            return new NcNormalizedLine(command.ToString(), comment.Length == 0 ? null : comment.ToString());
        }

        private static void AppendComment(StringBuilder comment, string text)
        {
            // Each piece is trimmed and blank pieces are skipped, so "( a )( )(b)" gives "a b".
            text = text.Trim();
            if (text.Length == 0)
            {
                return;
            }

            if (comment.Length > 0)
            {
                comment.Append(' ');
            }

            comment.Append(text);
        }

        /// <summary>
        /// Reads only the O word of a normalized command, without evaluating anything, so lines
        /// that are skipped over cannot fail.
        /// </summary>
        public static bool TryReadOHeader(string command, out string name, out NcInterpOCode code, out int end)
        {
            // These are the out values on every false return.
            name = null;
            code = NcInterpOCode.None;
            end = 0;
            if (string.IsNullOrEmpty(command))
            {
                return false;
            }

            int i = 0;
            // Only a leading N number is skipped here; a line starting with '/' returns false.
            if (command[i] == 'N')
            {
                i++;
                while (i < command.Length && char.IsDigit(command[i]))
                {
                    i++;
                }
            }

            if (i >= command.Length || command[i] != 'O')
            {
                return false;
            }

            i++;
            // A named O word takes everything up to the first '>', already upper-cased by
            // Normalize.
            if (i < command.Length && command[i] == '<')
            {
                int close = command.IndexOf('>', i);
                if (close < 0)
                {
                    return false;
                }

                name = command.Substring(i + 1, close - i - 1);
                i = close + 1;
            }
            else
            {
                int start = i;
                while (i < command.Length && char.IsDigit(command[i]))
                {
                    i++;
                }

                if (i == start)
                {
                    return false;
                }

                // Leading zeros are dropped so O0100 and O100 give the same name, and O000 gives
                // "0".
                name = command.Substring(start, i - start).TrimStart('0');
                if (name.Length == 0)
                {
                    name = "0";
                }
            }

            // The keyword must follow the name directly; end is the index just past it, relative
            // to the string passed in. An O word with no known keyword, such as a bare O100,
            // returns false.
            foreach (var keyword in OKeywords)
            {
                if (string.CompareOrdinal(command, i, keyword.Text, 0, keyword.Text.Length) == 0)
                {
                    code = keyword.Code;
                    end = i + keyword.Text.Length;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads a normalized command into its words. Throws on a malformed line.
        /// </summary>
        public Rs274Line Read(string command)
        {
            var line = new Rs274Line();
            this.text_ = command ?? string.Empty;
            this.pos_ = 0;

            if (this.Peek() == '/')
            {
                // Block delete is not switched on, so the line runs as if the slash were absent.
                this.pos_++;
            }

            // The N number takes digits only; "N" with no digits fails on the empty string and
            // throws, as does a number beyond the uint range.
            if (this.Peek() == 'N')
            {
                this.pos_++;
                int start = this.pos_;
                while (char.IsDigit(this.Peek()))
                {
                    this.pos_++;
                }

                if (!uint.TryParse(this.text_.Substring(start, this.pos_ - start), NumberStyles.None, CultureInfo.InvariantCulture, out uint n))
                {
                    throw new Rs274Exception("Bad format of line number");
                }

                line.NNumber = n;
            }

            // An O word takes over the rest of the line; no other words may follow it.
            if (this.Peek() == 'O')
            {
                this.ReadOWord(line);
                return line;
            }

            // Each pass consumes one parameter setting or one word; a digit or sign in word
            // position throws.
            while (this.pos_ < this.text_.Length)
            {
                char c = this.text_[this.pos_];
                if (c == '#')
                {
                    this.ReadAssignment(line);
                }
                else if (c >= 'A' && c <= 'Z')
                {
                    this.pos_++;
                    this.ReadWord(line, c);
                }
                else
                {
                    throw new Rs274Exception($"Bad character '{c}' used");
                }
            }

            return line;
        }

        private void ReadOWord(Rs274Line line)
        {
            // The header is read from a substring, so end is added to pos_ rather than assigned.
            if (!TryReadOHeader(this.text_.Substring(this.pos_), out string name, out NcInterpOCode code, out int end))
            {
                throw new Rs274Exception("Unknown or malformed O word");
            }

            line.OName = name;
            line.OCode = code;
            this.pos_ += end;
            switch (code)
            {
                // Each argument is a bracketed expression evaluated now, e.g. "O100CALL[1][2+3]"
                // records 1 and 5; the count limit is checked after all are read.
                case NcInterpOCode.Call:
                    while (this.Peek() == '[')
                    {
                        line.OArguments.Add(this.ReadExpression());
                    }

                    if (line.OArguments.Count > 30)
                    {
                        throw new Rs274Exception("Too many arguments to a subroutine call");
                    }

                    break;
                // These codes require a bracketed expression, which becomes OValue.
                case NcInterpOCode.If:
                case NcInterpOCode.ElseIf:
                case NcInterpOCode.While:
                case NcInterpOCode.Repeat:
                    if (this.Peek() != '[')
                    {
                        throw new Rs274Exception($"O word {code.ToString().ToLowerInvariant()} needs an expression in brackets");
                    }

                    line.OValue = this.ReadExpression();
                    break;
                // The value of return and endsub is optional; the other codes take nothing after
                // the keyword.
                case NcInterpOCode.Return:
                case NcInterpOCode.EndSub:
                    if (this.Peek() == '[')
                    {
                        line.OValue = this.ReadExpression();
                    }

                    break;
            }

            // Any text left over throws, e.g. "O100SUB[1]".
            if (this.pos_ < this.text_.Length)
            {
                throw new Rs274Exception("Unexpected text after O word");
            }
        }

        private void ReadAssignment(Rs274Line line)
        {
            this.pos_++;
            string name = null;
            int address = -1;
            if (this.Peek() == '<')
            {
                name = this.ReadName();
            }
            else
            {
                // The number is any real value, so "#[1+2]=5" sets parameter 3 and "##1=5" sets
                // the parameter numbered by the value of #1.
                address = this.ReadIndex();
            }

            if (this.Peek() != '=')
            {
                throw new Rs274Exception("Equal sign missing in parameter setting");
            }

            this.pos_++;
            // The value is evaluated now; the reader only records the setting and does not write
            // to the parameter source.
            line.Assignments.Add((address, name, this.ReadRealValue()));
        }

        private void ReadWord(Rs274Line line, char letter)
        {
            double value = this.ReadRealValue();
            switch (letter)
            {
                case 'G':
                    // The G value is scaled to tenths: G38.2 gives 382, while G1.25 gives 12.5,
                    // lies 0.5 from its rounding and throws. Several G codes may stand on one
                    // line.
                    double code10 = Math.Round(value * 10);
                    if (Math.Abs(value * 10 - code10) > 0.0001 || !KnownGCodes.Contains((int)code10) || code10 < 0)
                    {
                        throw new Rs274Exception(FormattableString.Invariant($"Unknown G code used: G{value}"));
                    }

                    line.GCodes.Add((GCode)(int)code10);
                    break;
                case 'M':
                    // An M value must be a non-negative whole number; several M codes may stand on
                    // one line.
                    double m = Math.Round(value);
                    if (Math.Abs(value - m) > 0.0001 || m < 0)
                    {
                        throw new Rs274Exception(FormattableString.Invariant($"Unknown M code used: M{value}"));
                    }

                    line.MCodes.Add((int)m);
                    break;
                case 'N':
                    throw new Rs274Exception("Line number (N word) must come first on the line");
                default:
                    // Every other letter may appear once per line and takes any real value.
                    if (line.Words.ContainsKey(letter))
                    {
                        throw new Rs274Exception($"Multiple {letter} words on one line");
                    }

                    line.Words.Add(letter, value);
                    break;
            }
        }

        /// <summary>
        /// A real value: a number, a parameter, a bracketed expression or a function, with an
        /// optional sign in front of the last three.
        /// </summary>
        private double ReadRealValue()
        {
            // Looking two characters ahead tells a signed literal, read by ReadNumber, from a sign
            // before a bracket, parameter or function.
            char c = this.Peek();
            char next = this.Peek(1);
            if (c == '[')
            {
                return this.ReadExpression();
            }

            if (c == '#')
            {
                return this.ReadParameter();
            }

            // The sign is applied to a recursive read, so "-#1" negates parameter 1, and "--5"
            // gives 5 because the inner read takes "-5" as a literal.
            if ((c == '-' || c == '+') && next != '.' && !char.IsDigit(next))
            {
                this.pos_++;
                double v = this.ReadRealValue();
                return c == '-' ? -v : v;
            }

            // A letter here starts a function name, so "XABS[-2]" sets X to 2, while "XY1" throws
            // because Y is read as an unknown function.
            if (c >= 'A' && c <= 'Z')
            {
                return this.ReadFunction();
            }

            return this.ReadNumber();
        }

        private double ReadNumber()
        {
            int start = this.pos_;
            // A sign reaches here only when a digit or '.' follows it.
            if (this.Peek() == '-' || this.Peek() == '+')
            {
                this.pos_++;
            }

            // At least one digit is needed before or after the point: "5." and ".5" are accepted,
            // a lone "." throws.
            bool digits = false;
            while (char.IsDigit(this.Peek()))
            {
                this.pos_++;
                digits = true;
            }

            if (this.Peek() == '.')
            {
                this.pos_++;
                while (char.IsDigit(this.Peek()))
                {
                    this.pos_++;
                    digits = true;
                }
            }

            if (!digits)
            {
                throw new Rs274Exception(this.pos_ < this.text_.Length
                    ? $"Bad number format near '{this.text_.Substring(start)}'"
                    : "Missing value at end of line");
            }

            // The invariant culture keeps '.' as the decimal point whatever the locale; an
            // exponent letter stops the scan, so it is read afterward as a word or function name.
            return double.Parse(this.text_.Substring(start, this.pos_ - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private double ReadParameter()
        {
            this.pos_++;
            if (this.Peek() == '<')
            {
                return this.parameters_.ReadNamed(this.ReadName());
            }

            // The number is itself a real value, so "##2" reads the parameter whose number is the
            // value of #2.
            return this.parameters_.ReadNumbered(this.ReadIndex());
        }

        /// <summary>
        /// The number of a numbered parameter: any real value that is a whole number.
        /// </summary>
        private int ReadIndex()
        {
            // The value may come within 0.0001 of a whole number: 1.00005 reads as 1, 1.5 throws.
            double value = this.ReadRealValue();
            double rounded = Math.Round(value);
            if (Math.Abs(value - rounded) > 0.0001)
            {
                throw new Rs274Exception(FormattableString.Invariant($"Parameter number {value} is not a whole number"));
            }

            return (int)rounded;
        }

        private string ReadName()
        {
            // pos_ is on '<'; the name runs to the first '>' and may hold any other character.
            int close = this.text_.IndexOf('>', this.pos_);
            if (close < 0)
            {
                throw new Rs274Exception("Named parameter not terminated by '>'");
            }

            string name = this.text_.Substring(this.pos_ + 1, close - this.pos_ - 1);
            if (name.Length == 0)
            {
                throw new Rs274Exception("Empty parameter name");
            }

            this.pos_ = close + 1;
            return name;
        }

        private double ReadExpression()
        {
            // Evaluates by precedence with a value stack and an operator stack. For [1+2*3]: 1 is
            // pushed, '+' is pushed, 2 is pushed, '*' binds tighter so nothing is applied, 3 is
            // pushed; at ']' '*' gives 6, then '+' gives 7.
            this.Expect('[');
            var values = new Stack<double>();
            var operators = new Stack<(string Text, int Precedence)>();
            // Each operand is a full real value, so nested brackets, parameters, functions and
            // signs recurse.
            values.Push(this.ReadRealValue());
            while (this.Peek() != ']')
            {
                // At the end of the text Peek gives '\0', which is not ']', so this check stops
                // the loop instead of ReadOperator.
                if (this.pos_ >= this.text_.Length)
                {
                    throw new Rs274Exception("Unclosed expression");
                }

                var op = this.ReadOperator();
                // Operators of equal or higher precedence are applied first, making every operator
                // left associative, "**" included: [2**3**2] is 64.
                while (operators.Count > 0 && operators.Peek().Precedence >= op.Precedence)
                {
                    Apply(values, operators.Pop().Text);
                }

                operators.Push(op);
                values.Push(this.ReadRealValue());
            }

            // Consumes the ']'; the remaining operators are applied from the top of the stack,
            // which holds ascending precedence.
            this.pos_++;
            while (operators.Count > 0)
            {
                Apply(values, operators.Pop().Text);
            }

            return values.Pop();
        }

        private (string Text, int Precedence) ReadOperator()
        {
            // The first entry matching at pos_ wins, so the array order decides between "**" and
            // "*".
            foreach (var op in Operators)
            {
                if (string.CompareOrdinal(this.text_, this.pos_, op.Text, 0, op.Text.Length) == 0)
                {
                    this.pos_ += op.Text.Length;
                    return op;
                }
            }

            throw new Rs274Exception($"Unknown operation near '{this.text_.Substring(this.pos_)}'");
        }

        private static void Apply(Stack<double> values, string op)
        {
            // The right operand is popped first because it was pushed last.
            double right = values.Pop();
            double left = values.Pop();
            double result;
            switch (op)
            {
                case "**":
                    // A negative base needs an exponent within TOLERANCE_EQUAL of a whole number;
                    // [-2**3] gives -8, [-2**0.5] throws.
                    if (left < 0 && Math.Abs(right - Math.Round(right)) > TOLERANCE_EQUAL)
                    {
                        throw new Rs274Exception("Attempt to raise a negative number to a non-integer power");
                    }

                    result = Math.Pow(left, right);
                    break;
                case "*": result = left * right; break;
                case "/":
                    // Only an exact zero divisor is rejected.
                    if (right == 0)
                    {
                        throw new Rs274Exception("Attempt to divide by zero");
                    }

                    result = left / right;
                    break;
                case "MOD":
                    if (right == 0)
                    {
                        throw new Rs274Exception("Attempt to divide by zero");
                    }

                    // C# '%' takes the sign of the left operand; adding |right| brings the result
                    // into [0, |right|): -7 MOD 3 gives -1, then 2.
                    result = left % right;
                    if (result < 0)
                    {
                        result += Math.Abs(right);
                    }

                    break;
                case "+": result = left + right; break;
                case "-": result = left - right; break;
                // EQ and NE compare within TOLERANCE_EQUAL; the ordering tests compare exactly.
                // All comparisons give 1 or 0.
                case "EQ": result = Math.Abs(left - right) < TOLERANCE_EQUAL ? 1 : 0; break;
                case "NE": result = Math.Abs(left - right) >= TOLERANCE_EQUAL ? 1 : 0; break;
                case "GT": result = left > right ? 1 : 0; break;
                case "GE": result = left >= right ? 1 : 0; break;
                case "LT": result = left < right ? 1 : 0; break;
                case "LE": result = left <= right ? 1 : 0; break;
                // Logical operators treat any non-zero value as true and give 1 or 0.
                case "AND": result = left != 0 && right != 0 ? 1 : 0; break;
                case "OR": result = left != 0 || right != 0 ? 1 : 0; break;
                // XOR is the one operator in the table not named by a case above.
                default: result = (left != 0) ^ (right != 0) ? 1 : 0; break;
            }

            values.Push(result);
        }

        private double ReadFunction()
        {
            // The name is the run of upper-case letters at pos_.
            int start = this.pos_;
            while (this.Peek() >= 'A' && this.Peek() <= 'Z')
            {
                this.pos_++;
            }

            string name = this.text_.Substring(start, this.pos_ - start);
            // EXISTS takes only #<name> and asks whether the parameter exists without reading its
            // value.
            if (name == "EXISTS")
            {
                this.Expect('[');
                this.Expect('#');
                if (this.Peek() != '<')
                {
                    throw new Rs274Exception("EXISTS needs a named parameter");
                }

                bool exists = this.parameters_.NamedExists(this.ReadName());
                this.Expect(']');
                return exists ? 1 : 0;
            }

            // Every other function needs a bracketed argument, evaluated before the name is
            // checked, so an error in the argument throws ahead of an unknown name.
            if (this.Peek() != '[')
            {
                throw new Rs274Exception($"Unknown word or function '{name}'");
            }

            double arg = this.ReadExpression();
            switch (name)
            {
                case "ABS": return Math.Abs(arg);
                case "ACOS":
                    CheckRange(arg, name);
                    // ACOS and ASIN return degrees; CheckRange first rejects arguments outside -1
                    // to 1.
                    return Math.Acos(arg) * 180.0 / Math.PI;
                case "ASIN":
                    CheckRange(arg, name);
                    return Math.Asin(arg) * 180.0 / Math.PI;
                case "ATAN":
                    // ATAN takes two bracketed expressions joined by '/', y first: ATAN[1]/[1]
                    // gives 45 degrees by Atan2.
                    this.Expect('/');
                    double x = this.ReadExpression();
                    return Math.Atan2(arg, x) * 180.0 / Math.PI;
                // The arguments of COS, SIN and TAN are in degrees.
                case "COS": return Math.Cos(arg * Math.PI / 180.0);
                case "EXP": return Math.Exp(arg);
                // FIX rounds down and FUP rounds up: FIX[-1.5] is -2, FUP[-1.5] is -1.
                case "FIX": return Math.Floor(arg);
                case "FUP": return Math.Ceiling(arg);
                case "LN":
                    if (arg <= 0)
                    {
                        throw new Rs274Exception("Zero or negative argument to LN");
                    }

                    return Math.Log(arg);
                // Halves round away from zero: 2.5 gives 3, -2.5 gives -3.
                case "ROUND": return Math.Round(arg, MidpointRounding.AwayFromZero);
                case "SIN": return Math.Sin(arg * Math.PI / 180.0);
                case "SQRT":
                    if (arg < 0)
                    {
                        throw new Rs274Exception("Negative argument to SQRT");
                    }

                    return Math.Sqrt(arg);
                case "TAN": return Math.Tan(arg * Math.PI / 180.0);
                default:
                    throw new Rs274Exception($"Unknown function '{name}'");
            }
        }

        private static void CheckRange(double arg, string name)
        {
            if (arg < -1.0 || arg > 1.0)
            {
                throw new Rs274Exception($"Argument to {name} out of range");
            }
        }

        private void Expect(char c)
        {
            if (this.Peek() != c)
            {
                throw new Rs274Exception($"'{c}' expected");
            }

            this.pos_++;
        }

        /// <summary>
        /// '\0' matches no character the readers look for, so a check at the end of the text fails
        /// instead of indexing past it.
        /// </summary>
        private char Peek(int ahead = 0)
        {
            int i = this.pos_ + ahead;
            return i < this.text_.Length ? this.text_[i] : '\0';
        }
    }
}
