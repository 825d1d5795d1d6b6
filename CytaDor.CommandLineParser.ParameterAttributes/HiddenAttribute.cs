/*
 * Marker for properties; ParameterInfo reports its presence through Hidden.
 */
using System;

namespace CytaDor.CommandLineParser.ParameterAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class HiddenAttribute : Attribute
    {
    }
}
