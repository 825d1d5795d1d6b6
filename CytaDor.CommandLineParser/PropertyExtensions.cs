/*
 * Report whether a property carries RequiredAttribute or ObsoleteAttribute, looked up with inherit
 * set to true.
 */
using System;
using System.Reflection;
using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser
{
    internal static class PropertyExtensions
    {
        public static bool IsRequired(this PropertyInfo property)
        {
            return property.GetCustomAttribute<RequiredAttribute>(true) != null;
        }

        public static bool IsObsolete(this PropertyInfo property)
        {
            return property.GetCustomAttribute<ObsoleteAttribute>(true) != null;
        }
    }
}
