/*
 * Wraps a public property that carries a ParameterAttribute, or a subclass of it. It answers what
 * parsing and help need: switches, whether the parameter is required, its set membership, and
 * whether it is an array or a group. From(Type) turns a parameter class into the list that
 * ParameterParser walks, skipping unmarked properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser
{
    internal class ParameterInfo : IParameterInfo
    {
        /// <summary>
        /// Stays NotRequired unless From finds a RequireSetAttribute, whose name RequiredSetTracker
        /// then counts.
        /// </summary>
        public RequiredSet RequiredSet { get; private set; } = RequiredSet.NotRequired;
        public ParameterInfo(PropertyInfo property, ParameterAttribute attribute)
        {
            Property = property;
            Attribute = attribute;
        }

        public static ParameterInfo[] From(Type parameterGroupType)
        {
            return parameterGroupType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(From).Where(p => p != null).ToArray();
        }

        public static ParameterInfo From(PropertyInfo property)
        {
            var attribute = property.GetCustomAttribute<ParameterAttribute>(true);
            // A property without the attribute gives null, which From(Type) filters out.
            if (attribute == null) return null;
            var parameter = new ParameterInfo(property, attribute);
            var requiredSetAttribute = property.GetCustomAttribute<RequireSetAttribute>(true);
            if (requiredSetAttribute != null)
            {
                parameter.RequiredSet = new RequiredSet(requiredSetAttribute.SetName);
            }
            return parameter;
        }

        /// <summary>
        /// The property name, which ParameterSetBuilder also uses as its collection key.
        /// </summary>
        public string Name => Property.Name;
        public string Description => Attribute.Description;
        public IReadOnlyList<string> Switches => Attribute.Switches;
        public PropertyInfo Property { get; }
        public ParameterAttribute Attribute { get; }
        /// <summary>
        /// Comes from RequiredAttribute alone, independent of any required set.
        /// </summary>
        public bool IsRequired => Property.IsRequired();
        public Type PropertyType => Property.PropertyType;
        public bool IsObsolete => Property.IsObsolete();

        public ParameterMatch GetMatch(string arg)
        {
            return Attribute.Match(arg);
        }

        public T GetAttribute<T>() where T : Attribute
        {
            return Property.GetCustomAttribute<T>();
        }

        public bool HasAttribute<T>() where T : Attribute
        {
            return Property.GetCustomAttribute<T>() != null;
        }

        public bool IsSwitch => Attribute is SwitchAttribute;
        public Type Type => Property.PropertyType;

        public bool Hidden => HasAttribute<HiddenAttribute>();

        public bool IsArray => PropertyType.IsArray;

        /// <summary>
        /// A group is either marked explicitly or is a reference-typed property with no switches.
        /// For example, [Parameter] Options Nested is a group, while [Parameter("-n")] Options
        /// Nested is not.
        /// </summary>
        public bool IsParameterGroup => Attribute is ParameterGroupAttribute ||
                                        (!Switches.Any() && !PropertyType.IsValueType);
    }
}
