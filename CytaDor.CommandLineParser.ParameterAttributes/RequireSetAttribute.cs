/*
 * Puts a property into a named set; RequiredSetTracker demands at least one supplied parameter per
 * set.
 */
using System;

namespace CytaDor.CommandLineParser.ParameterAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class RequireSetAttribute : Attribute
    {
        public RequireSetAttribute(string setName)
        {
            SetName = setName;
        }

        public string SetName { get; }
    }
}
