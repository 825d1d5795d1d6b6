using System;
using System.Globalization;

namespace CytaDor.DeviceApis.DeviceAbstractions.Queries
{
    /// <summary>
    /// Starts AQS filters; <see cref="IAqsExpressionExtensions"/> joins them.
    /// </summary>
    public static class Aqs
    {
        /// <summary>
        /// The property equals the value: <c>Name:=Value</c>.
        /// </summary>
        public static IAqsExpression WhereEquals(string propertyName, object value) =>
            new Comparison(propertyName, ":=", value);

        internal static IAqsExpression Join(IAqsExpression left, string op, IAqsExpression right) =>
            new Junction(left, op, right);

        /// <summary>
        /// AQS literals: GUIDs in quoted braces, booleans as structured query values, numbers and
        /// enumeration values as integers, everything else as a quoted string.
        /// </summary>
        private static string FormatValue(object value)
        {
            switch (value)
            {
                case Guid guid:
                    return "\"" + guid.ToString("B") + "\"";
                case bool flag:
                    return flag ? "System.StructuredQueryType.Boolean#True" : "System.StructuredQueryType.Boolean#False";
                case Enum enumValue:
                    return Convert.ToInt64(enumValue, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case IFormattable number when !(value is string):
                    return number.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return "\"" + value.ToString().Replace("\"", "\"\"") + "\"";
            }
        }

        private sealed class Comparison : IAqsExpression
        {
            public Comparison(string propertyName, string op, object value)
            {
                Query = propertyName + op + FormatValue(value);
            }

            public string Query { get; }

            public override string ToString() => Query;
        }

        private sealed class Junction : IAqsExpression
        {
            private readonly string op;

            public Junction(IAqsExpression left, string op, IAqsExpression right)
            {
                this.op = op;
                Query = Operand(left) + " " + op + " " + Operand(right);
            }

            public string Query { get; }

            /// <summary>
            /// A junction of another operator is put in parentheses, so the text keeps the order
            /// in which the expressions were built.
            /// </summary>
            private string Operand(IAqsExpression expression) =>
                expression is Junction junction && junction.op != op ? "(" + expression.Query + ")" : expression.Query;

            public override string ToString() => Query;
        }
    }
}
