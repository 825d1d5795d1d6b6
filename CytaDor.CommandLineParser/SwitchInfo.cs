/*
 * An IParameterInfo built from bare switch strings with no property behind it. It is
 * boolean-typed, required, visible, in no required set, and carries no attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser
{
    internal class SwitchInfo : IParameterInfo
    {
        private readonly string[] switches;

        public SwitchInfo(string[] switches)
        {
            this.switches = switches;
        }

        public ParameterMatch GetMatch(string arg)
        {
            // Uses exact, case-sensitive equality and reports the first equal switch, or null when
            // none matches.
            var hasMatch = switches.FirstOrDefault(s => s == arg);
            return new ParameterMatch(hasMatch != null, hasMatch);
        }

        public T GetAttribute<T>() where T : Attribute
        {
            // Null for every attribute type, since T is a class.
            return default(T);
        }

        public IReadOnlyList<string> Switches => switches;
        public string Description => "";
        public bool IsRequired => true;
        public bool IsObsolete => false;
        public bool IsSwitch => true;
        public Type Type => typeof(bool);
        public RequiredSet RequiredSet => RequiredSet.NotRequired;

        public bool Hidden => false;
    }
}
