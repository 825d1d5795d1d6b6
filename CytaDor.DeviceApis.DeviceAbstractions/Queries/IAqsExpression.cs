namespace CytaDor.DeviceApis.DeviceAbstractions.Queries
{
    /// <summary>
    /// A filter in the Advanced Query Syntax that device enumeration takes.
    /// </summary>
    public interface IAqsExpression
    {
        /// <summary>
        /// The filter as AQS text.
        /// </summary>
        string Query { get; }
    }
}
