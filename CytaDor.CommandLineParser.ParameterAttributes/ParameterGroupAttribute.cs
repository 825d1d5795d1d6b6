/*
 * Marks a property as a nested group. It has no switches, so Match never succeeds.
 */
using System;

namespace CytaDor.CommandLineParser.ParameterAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterGroupAttribute : ParameterAttribute
    {
        public ParameterGroupAttribute() : base(new string[] { })
        {
        }
    }
}
