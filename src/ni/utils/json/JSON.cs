/*
 * Parses JSON text into JSONNode trees with a recursive-descent Parser that moves one position
 * cursor through the string. Parse creates a new Parser for each call and turns any ParseException
 * into a logged warning and a null result, so a failed parse and the text "null" both return null.
 * Each parse method starts with myPos on the value's first character and leaves it just past what
 * it read. parseObject and parseArray count nesting through enter and leave to bound the
 * recursion, and error() derives the line and column from myPos at the moment of failure.
 */
using System;
using System.Globalization;
using System.Text;

namespace ni.utils.json
{
    /// <summary>
    /// JSON text reader. Strict JSON (RFC 8259): objects, arrays, strings with escapes (\uXXXX included),
    /// numbers, true, false, null. A leading byte order mark is skipped.
    /// Integers that fit a long become JSONLong, other numbers JSONNumber; a JSON null is stored as a null node.
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// Objects and arrays may nest this many levels; the next level throws, which bounds the
        /// recursion depth on hostile or broken input.
        /// </summary>
        private const int MaxDepth = 512;

        /// <summary>
        /// Parses the text. Returns null when the text is empty or not valid JSON (a warning with the line and
        /// column is logged): JsonSerializer and its callers test for that (validate(), create()).
        /// </summary>
        public static JSONNode Parse(string text)
        {
            try
            {
                return new Parser(text).parseDocument();
            }
            catch (ParseException e)
            {
                UnityEngine.Debug.LogWarning("JSON.Parse: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Private to the reader, so Parse turns only the Parser's own errors into a null result;
        /// other exceptions pass out of Parse.
        /// </summary>
        private class ParseException : Exception
        {
            public ParseException(string message)
                : base(message)
            {
            }
        }

        private class Parser
        {
            private readonly string myText;
            /// <summary>
            /// Index of the next character to read.
            /// </summary>
            private int myPos;
            /// <summary>
            /// Number of objects and arrays currently open around the cursor.
            /// </summary>
            private int myDepth;

            public Parser(string text)
            {
                // A null text is read as empty and so fails with "empty text".
                myText = text ?? string.Empty;
            }

            public JSONNode parseDocument()
            {
                // Only a mark at index 0 is skipped; one anywhere else outside a string is an
                // unexpected character.
                if (myText.Length > 0 && myText[0] == '\uFEFF')
                {
                    myPos = 1;
                }

                skipWhitespace();
                // Whitespace-only text also counts as empty. This message carries no position
                // because it is not built through error().
                if (myPos >= myText.Length)
                {
                    throw new ParseException("empty text");
                }

                var root = parseValue();
                skipWhitespace();
                // Rejects trailing content such as "{} {}" or "1 2", so exactly one root value is
                // accepted.
                if (myPos < myText.Length)
                {
                    throw error("unexpected text after the end of the root value");
                }

                return root;
            }

            private JSONNode parseValue()
            {
                if (myPos >= myText.Length)
                {
                    throw error("unexpected end of text, a value was expected");
                }

                var c = myText[myPos];
                // The first character decides the kind of value; a literal is then checked in full
                // by expectWord.
                switch (c)
                {
                    case '{':
                        return parseObject();
                    case '[':
                        return parseArray();
                    case '"':
                        return new JSONString(parseString());
                    case 't':
                        expectWord("true");
                        return new JSONBool(true);
                    case 'f':
                        expectWord("false");
                        return new JSONBool(false);
                    case 'n':
                        expectWord("null");
                        return null;
                    default:
                        // A leading '+' or '.' is not valid JSON and falls through to the error
                        // below.
                        if (c == '-' || (c >= '0' && c <= '9'))
                        {
                            return parseNumber();
                        }

                        throw error("unexpected character '" + c + "', a value was expected");
                }
            }

            private JSONObject parseObject()
            {
                enter();
                var result = new JSONObject();
                myPos++; // '{'
                skipWhitespace();
                // peek() gives '\0' at the end of the text, so an unclosed "{" goes on to the key
                // check and fails there.
                if (peek() == '}')
                {
                    myPos++;
                    leave();
                    return result;
                }

                while (true)
                {
                    skipWhitespace();
                    // This also catches a trailing comma: in {"a":1,} the loop comes back here and
                    // finds '}' instead of a key.
                    if (peek() != '"')
                    {
                        throw error("a key (a quoted string) was expected");
                    }

                    var key = parseString();
                    skipWhitespace();
                    if (peek() != ':')
                    {
                        throw error("':' was expected after the key \"" + key + "\"");
                    }

                    myPos++;
                    skipWhitespace();
                    // The value may be a nested object or array, which recurses with the same
                    // cursor.
                    result.Add(key, parseValue());
                    skipWhitespace();
                    var c = peek();
                    if (c == ',')
                    {
                        myPos++;
                        continue;
                    }

                    if (c == '}')
                    {
                        myPos++;
                        leave();
                        return result;
                    }

                    throw error("',' or '}' was expected in an object");
                }
            }

            private JSONArray parseArray()
            {
                enter();
                var result = new JSONArray();
                myPos++; // '['
                skipWhitespace();
                if (peek() == ']')
                {
                    myPos++;
                    leave();
                    return result;
                }

                while (true)
                {
                    skipWhitespace();
                    // A trailing comma, as in [1,], reaches parseValue on ']' and fails there as
                    // an unexpected character.
                    result.Add(parseValue());
                    skipWhitespace();
                    var c = peek();
                    if (c == ',')
                    {
                        myPos++;
                        continue;
                    }

                    if (c == ']')
                    {
                        myPos++;
                        leave();
                        return result;
                    }

                    throw error("',' or ']' was expected in an array");
                }
            }

            private string parseString()
            {
                var start = myPos;
                myPos++; // opening quote
                // Created only at the first backslash, so a string without escapes is cut from the
                // text with a single Substring.
                StringBuilder sb = null;
                // Start of the current unescaped run, which is appended in one piece when an
                // escape or the closing quote is reached.
                var runStart = myPos;
                while (true)
                {
                    if (myPos >= myText.Length)
                    {
                        // Moves the cursor back so the error reports where the string opened, not
                        // the end of the text.
                        myPos = start;
                        throw error("unterminated string");
                    }

                    var c = myText[myPos];
                    if (c == '"')
                    {
                        string result;
                        if (sb == null)
                        {
                            result = myText.Substring(runStart, myPos - runStart);
                        }
                        else
                        {
                            sb.Append(myText, runStart, myPos - runStart);
                            result = sb.ToString();
                        }

                        myPos++;
                        return result;
                    }

                    // Raw characters below U+0020, tab and newline included, are not allowed
                    // inside JSON strings.
                    if (c < ' ')
                    {
                        throw error("control character (code " + (int)c + ") inside a string; it must be escaped");
                    }

                    if (c != '\\')
                    {
                        myPos++;
                        continue;
                    }

                    if (sb == null)
                    {
                        sb = new StringBuilder();
                    }

                    sb.Append(myText, runStart, myPos - runStart);
                    myPos++; // backslash
                    if (myPos >= myText.Length)
                    {
                        myPos = start;
                        throw error("unterminated string");
                    }

                    var e = myText[myPos];
                    switch (e)
                    {
                        case '"':
                            sb.Append('"');
                            break;
                        case '\\':
                            sb.Append('\\');
                            break;
                        case '/':
                            sb.Append('/');
                            break;
                        case 'b':
                            sb.Append('\b');
                            break;
                        case 'f':
                            sb.Append('\f');
                            break;
                        case 'n':
                            sb.Append('\n');
                            break;
                        case 'r':
                            sb.Append('\r');
                            break;
                        case 't':
                            sb.Append('\t');
                            break;
                        case 'u':
                            // parseHex4 reads the digits after the 'u'. The +4 here and the +1
                            // below together step over the 'u' and all four digits.
                            sb.Append(parseHex4());
                            myPos += 4;
                            break;
                        default:
                            throw error("invalid escape '\\" + e + "' in a string");
                    }

                    // For the string "a\nb", the run "a" is appended, then a newline, and the next
                    // run starts at 'b', which gives a three-character result.
                    myPos++;
                    runStart = myPos;
                }
            }

            /// <summary>Reads the 4 hex digits after "\u" (myPos is on the 'u').</summary>
            private char parseHex4()
            {
                // With myPos on the 'u', the digits are at myPos+1 to myPos+4, so myPos+4 must be
                // a valid index.
                if (myPos + 4 >= myText.Length)
                {
                    throw error("'\\u' must be followed by 4 hex digits");
                }

                var code = 0;
                for (var i = 1; i <= 4; i++)
                {
                    var h = myText[myPos + i];
                    int digit;
                    if (h >= '0' && h <= '9')
                    {
                        digit = h - '0';
                    }
                    else if (h >= 'a' && h <= 'f')
                    {
                        digit = h - 'a' + 10;
                    }
                    else if (h >= 'A' && h <= 'F')
                    {
                        digit = h - 'A' + 10;
                    }
                    else
                    {
                        throw error("'\\u' must be followed by 4 hex digits");
                    }

                    // Each digit shifts the code one hex place. The result is a single UTF-16
                    // unit, so a character outside the BMP arrives as two escapes and is rebuilt
                    // by appending both.
                    code = code * 16 + digit;
                }

                return (char)code;
            }

            private JSONNode parseNumber()
            {
                var start = myPos;
                var isInteger = true;
                if (peek() == '-')
                {
                    myPos++;
                }

                // A leading zero ends the integer part, so in "01" the '1' is left for the caller,
                // which then reports an error.
                if (peek() == '0')
                {
                    myPos++;
                }
                else if (isDigit(peek()))
                {
                    skipDigits();
                }
                else
                {
                    throw error("a digit was expected in a number");
                }

                // The fraction and the exponent are optional, but each needs at least one digit,
                // so "1." and "1e" fail.
                if (peek() == '.')
                {
                    isInteger = false;
                    myPos++;
                    if (!isDigit(peek()))
                    {
                        throw error("a digit was expected after the decimal point");
                    }

                    skipDigits();
                }

                if (peek() == 'e' || peek() == 'E')
                {
                    isInteger = false;
                    myPos++;
                    if (peek() == '+' || peek() == '-')
                    {
                        myPos++;
                    }

                    if (!isDigit(peek()))
                    {
                        throw error("a digit was expected in the exponent");
                    }

                    skipDigits();
                }

                var text = myText.Substring(start, myPos - start);
                if (isInteger)
                {
                    long integer;
                    // Only a plain integer within long range stays exact. "-0" becomes JSONLong 0,
                    // while 9223372036854775808 is one past long.MaxValue and falls through to
                    // double.
                    if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out integer))
                    {
                        return new JSONLong(integer);
                    }
                }

                // Reached for fractions, exponents and out-of-range integers, so 1e2 gives
                // JSONNumber 100 even though it is whole. The invariant culture keeps '.' as the
                // decimal point whatever the device locale.
                return new JSONNumber(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
            }

            private void skipDigits()
            {
                while (isDigit(peek()))
                {
                    myPos++;
                }
            }

            private static bool isDigit(char c)
            {
                return c >= '0' && c <= '9';
            }

            private void expectWord(string word)
            {
                // Checks only the word itself, so in "truex" the 'x' is reported later by whatever
                // reads next.
                if (string.CompareOrdinal(myText, myPos, word, 0, word.Length) != 0)
                {
                    throw error("unknown word, a value was expected");
                }

                myPos += word.Length;
            }

            /// <summary>The current character, or '\0' at the end of the text.</summary>
            private char peek()
            {
                // The sentinel keeps callers from indexing past the text. Where a token must
                // follow, reaching the end fails their test like any other wrong character.
                return myPos < myText.Length ? myText[myPos] : '\0';
            }

            private void skipWhitespace()
            {
                while (myPos < myText.Length)
                {
                    var c = myText[myPos];
                    // Only the four JSON whitespace characters are skipped; others, such as a
                    // non-breaking space, are rejected where a value or punctuation is expected.
                    if (c != ' ' && c != '\t' && c != '\n' && c != '\r')
                    {
                        return;
                    }

                    myPos++;
                }
            }

            private void enter()
            {
                // Incremented before the check, so exactly MaxDepth levels are allowed.
                if (++myDepth > MaxDepth)
                {
                    throw error("nesting deeper than " + MaxDepth + " levels");
                }
            }

            /// <summary>
            /// Called only on successful returns; after an error the parser is discarded, so the
            /// count never needs restoring.
            /// </summary>
            private void leave()
            {
                myDepth--;
            }

            private ParseException error(string message)
            {
                var line = 1;
                var column = 1;
                var end = Math.Min(myPos, myText.Length);
                for (var i = 0; i < end; i++)
                {
                    if (myText[i] == '\n')
                    {
                        line++;
                        column = 1;
                    }
                    else
                    {
                        column++;
                    }
                }

                // Quotes up to 30 characters from the failure point, with line breaks turned into
                // spaces so the message stays on one line. At the end of the text it says "(end of
                // text)" instead.
                var nearLength = Math.Min(30, myText.Length - end);
                var near = myText.Substring(end, nearLength).Replace('\n', ' ').Replace('\r', ' ');
                return new ParseException(message + " at line " + line + ", column " + column
                    + (nearLength > 0 ? " near '" + near + "'" : " (end of text)"));
            }
        }
    }
}
