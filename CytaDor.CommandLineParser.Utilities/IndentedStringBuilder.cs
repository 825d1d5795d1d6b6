/*
 * Builds text under a current indent prefix that grows and shrinks through disposable scopes.
 * Append writes the indent only when the previous write ended a line, and repeats it after each
 * embedded newline. AppendLine always ends the line, so the next write starts indented.
 */
using System;
using System.Text;

namespace CytaDor.CommandLineParser.Utilities
{
    internal class IndentedStringBuilder
    {
        private readonly StringBuilder builder = new StringBuilder();
        private string indent = "";
        private bool atNewLine = true;
        public string DefaultIndent = "  ";

        public IndentedStringBuilder Append(string text)
        {
            AddIndent();
            // Each embedded newline is followed by the current indent, so multi-line text keeps
            // its left edge.
            text = text.Replace(Environment.NewLine, Environment.NewLine + indent);
            builder.Append(text);
            atNewLine = text.EndsWith(Environment.NewLine);
            return this;
        }

        public IndentedStringBuilder AppendLine(string line = "")
        {
            Append(line);
            builder.AppendLine();
            atNewLine = true;
            return this;
        }

        internal IndentedStringBuilder AppendColumn(string text, int width)
        {
            // Pads text to the width, e.g. "-v" in width 6 gives "-v    ". Text as long as the
            // width or longer gets a single space instead.
            var padding = text.Length < width ? new string(' ', width - text.Length) : " ";
            return Append(text + padding);
        }

        private class IndentScope : IDisposable
        {
            private readonly IndentedStringBuilder builder;
            public IndentScope(string indent, IndentedStringBuilder builder)
            {
                Indent = indent;
                this.builder = builder;
            }

            public string Indent { get; }

            public void Dispose()
            {
                builder.DecreaseIndent(Indent);
            }
        }

        public IDisposable WithIndent()
        {
            return WithIndent(DefaultIndent);
        }

        public IDisposable WithIndent(int spaces)
        {
            return WithIndent(new string(' ', spaces));
        }

        /// <summary>
        /// The returned scope removes extraIndent on Dispose. Scopes must therefore be disposed in
        /// reverse order of creation, as nested using blocks do.
        /// </summary>
        public IDisposable WithIndent(string extraIndent)
        {
            var toReturn = new IndentScope(extraIndent, this);
            indent += extraIndent;
            return toReturn;
        }

        private void DecreaseIndent(string dec)
        {
            // Trims by length from the end, which relies on the most recently added indent being
            // removed first.
            indent = indent.Substring(0, indent.Length - dec.Length);
        }

        public override string ToString()
        {
            return builder.ToString();
        }

        private void AddIndent()
        {
            if (atNewLine)
            {
                builder.Append(indent);
            }
        }
    }
}
