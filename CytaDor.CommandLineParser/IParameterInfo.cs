/*
 * Metadata for one parameter, read by the help printer: its switches, flags, type, visibility,
 * attribute lookup and required set, plus matching a single argument.
 */
using System;
using System.Collections.Generic;
using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser
{
    internal interface IParameterInfo
    {
        string Description { get; }

        IReadOnlyList<string> Switches { get; }

        bool IsRequired { get; }

        bool IsObsolete { get; }

        bool IsSwitch { get; }

        Type Type { get; }

        ParameterMatch GetMatch(string arg);

        T GetAttribute<T>()
            where T : Attribute;

        RequiredSet RequiredSet { get; }

        bool Hidden { get; }
    }
}
