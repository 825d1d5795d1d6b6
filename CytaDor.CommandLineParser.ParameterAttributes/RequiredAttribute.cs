/*
 * Marker that PropertyExtensions.IsRequired checks; a missing required parameter makes parsing
 * throw.
 */
using System;

namespace CytaDor.CommandLineParser.ParameterAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredAttribute : Attribute
    {
    }
}
