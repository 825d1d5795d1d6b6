/*
 * Declares a property as a command-line parameter with its switches and description, and tests a
 * token against those switches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.CommandLineParser.ParameterAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterAttribute : Attribute
    {
        public string Description { get; set; } = "";
        private readonly string[] switches;

        public ParameterAttribute(params string[] switches)
        {
            this.switches = switches;
        }

        public IReadOnlyList<string> Switches => switches;

        public ParameterMatch Match(string arg)
        {
            // The comparison is exact and case-sensitive. When nothing equals arg, UsedSwitch is
            // null and Matches is false.
            var hasMatch = switches.FirstOrDefault(s => s == arg);
            return new ParameterMatch(hasMatch != null, hasMatch);
        }
    }
}
