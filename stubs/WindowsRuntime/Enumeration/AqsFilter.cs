// Part of the Windows Runtime stand-in: what Windows' device query engine does with an AQS
// filter, for the forms the callers build: Property:=Value comparisons joined by AND, OR, NOT and
// parentheses. Values: "quoted" strings and GUIDs, System.StructuredQueryType.Boolean#True/False,
// integers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Windows.Devices.Enumeration
{
    internal abstract class AqsFilter
    {
        public abstract bool Matches(IReadOnlyDictionary<string, object> properties);

        /// <summary>
        /// An empty filter matches every object.
        /// </summary>
        public static AqsFilter Parse(string aqs)
        {
            var parser = new Parser(Tokenize(aqs ?? string.Empty));
            if (parser.AtEnd)
            {
                return new Constant(true);
            }

            var filter = parser.ParseOr();
            if (!parser.AtEnd)
            {
                throw new ArgumentException($"Unexpected '{parser.Peek}' in the device query: {aqs}");
            }

            return filter;
        }

        private static List<string> Tokenize(string text)
        {
            var tokens = new List<string>();
            var i = 0;
            while (i < text.Length)
            {
                var c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '(' || c == ')')
                {
                    tokens.Add(c.ToString());
                    i++;
                }
                else if (c == ':' && i + 1 < text.Length && text[i + 1] == '=')
                {
                    tokens.Add(":=");
                    i += 2;
                }
                else if (c == '"')
                {
                    // A quoted value; "" inside stands for one quote.
                    var value = new StringBuilder("\"");
                    i++;
                    while (i < text.Length && !(text[i] == '"' && (i + 1 >= text.Length || text[i + 1] != '"')))
                    {
                        value.Append(text[i]);
                        i += text[i] == '"' ? 2 : 1;
                    }

                    tokens.Add(value.ToString());
                    i++;
                }
                else
                {
                    var start = i;
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '(' && text[i] != ')' && text[i] != '"' &&
                           !(text[i] == ':' && i + 1 < text.Length && text[i + 1] == '='))
                    {
                        i++;
                    }

                    if (i == start)
                    {
                        throw new ArgumentException($"Unexpected '{text[i]}' in the device query: {text}");
                    }

                    tokens.Add(text.Substring(start, i - start));
                }
            }

            return tokens;
        }

        private sealed class Parser
        {
            private readonly List<string> tokens;
            private int position;

            public Parser(List<string> tokens)
            {
                this.tokens = tokens;
            }

            public bool AtEnd => position >= tokens.Count;

            public string Peek => AtEnd ? null : tokens[position];

            public AqsFilter ParseOr()
            {
                var left = ParseAnd();
                while (IsKeyword("OR"))
                {
                    position++;
                    left = new Junction(left, ParseAnd(), false);
                }

                return left;
            }

            private AqsFilter ParseAnd()
            {
                var left = ParseUnary();
                while (IsKeyword("AND"))
                {
                    position++;
                    left = new Junction(left, ParseUnary(), true);
                }

                return left;
            }

            private AqsFilter ParseUnary()
            {
                if (IsKeyword("NOT"))
                {
                    position++;
                    return new Not(ParseUnary());
                }

                if (Peek == "(")
                {
                    position++;
                    var inner = ParseOr();
                    Expect(")");
                    return inner;
                }

                var property = Next();
                Expect(":=");
                // Only the := operator is parsed. Windows' query syntax also accepts other
                // comparisons, such as :<> for not equal, :< and :>, and :~< for starts with.
                // Those reach Expect(":=") here and throw ArgumentException, where Windows would
                // run the query.
                return new Comparison(property, Next());
            }

            private bool IsKeyword(string keyword) => string.Equals(Peek, keyword, StringComparison.Ordinal);

            private string Next()
            {
                if (AtEnd)
                {
                    throw new ArgumentException("The device query ends too early.");
                }

                return tokens[position++];
            }

            private void Expect(string token)
            {
                if (Next() != token)
                {
                    throw new ArgumentException($"The device query lacks '{token}' at token {position}; only Property:=Value comparisons are served.");
                }
            }
        }

        private sealed class Constant : AqsFilter
        {
            private readonly bool value;

            public Constant(bool value)
            {
                this.value = value;
            }

            public override bool Matches(IReadOnlyDictionary<string, object> properties) => value;
        }

        private sealed class Junction : AqsFilter
        {
            private readonly AqsFilter left;
            private readonly AqsFilter right;
            private readonly bool all;

            public Junction(AqsFilter left, AqsFilter right, bool all)
            {
                this.left = left;
                this.right = right;
                this.all = all;
            }

            public override bool Matches(IReadOnlyDictionary<string, object> properties) =>
                all ? left.Matches(properties) && right.Matches(properties) : left.Matches(properties) || right.Matches(properties);
        }

        private sealed class Not : AqsFilter
        {
            private readonly AqsFilter inner;

            public Not(AqsFilter inner)
            {
                this.inner = inner;
            }

            public override bool Matches(IReadOnlyDictionary<string, object> properties) => !inner.Matches(properties);
        }

        private sealed class Comparison : AqsFilter
        {
            private readonly string property;
            private readonly string literal;

            public Comparison(string property, string literal)
            {
                this.property = property;
                this.literal = literal.StartsWith("\"", StringComparison.Ordinal) ? literal.Substring(1) : literal;
            }

            /// <summary>
            /// An object without the property does not match.
            /// </summary>
            public override bool Matches(IReadOnlyDictionary<string, object> properties)
            {
                if (!properties.TryGetValue(property, out var value) || value == null)
                {
                    return false;
                }

                switch (value)
                {
                    case Guid guid:
                        return Guid.TryParse(literal, out var other) && guid == other;
                    case bool flag:
                        return string.Equals(literal, flag ? "System.StructuredQueryType.Boolean#True" : "System.StructuredQueryType.Boolean#False", StringComparison.OrdinalIgnoreCase);
                    case string text:
                        return string.Equals(text, literal, StringComparison.OrdinalIgnoreCase);
                    default:
                        return decimal.TryParse(literal, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) &&
                               Convert.ToDecimal(value, CultureInfo.InvariantCulture) == number;
                }
            }
        }
    }
}
