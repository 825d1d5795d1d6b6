namespace CytaDor.DeviceApis.DeviceAbstractions.Queries
{
    /// <summary>
    /// Joins AQS filters with AND and OR.
    /// </summary>
    public static class IAqsExpressionExtensions
    {
        public static IAqsExpression And(this IAqsExpression expression, IAqsExpression other) =>
            Aqs.Join(expression, "AND", other);

        public static IAqsExpression AndEquals(this IAqsExpression expression, string propertyName, object value) =>
            expression.And(Aqs.WhereEquals(propertyName, value));

        /// <summary>
        /// Only the new comparison is joined by OR; an AND chain on the left is put in parentheses,
        /// as in (A AND B) OR C:=1.
        /// </summary>
        public static IAqsExpression OrEquals(this IAqsExpression expression, string propertyName, object value) =>
            Aqs.Join(expression, "OR", Aqs.WhereEquals(propertyName, value));
    }
}
