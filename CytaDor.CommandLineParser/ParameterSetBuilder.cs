/*
 * Builds one parameter object. Create instantiates it and opens a list for each array-typed
 * parameter property. SetValue assigns scalar values at once but appends array elements to the
 * lists. Build turns each list into a typed array and assigns it, so Build must come after every
 * SetValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.CommandLineParser.Utilities;

namespace CytaDor.CommandLineParser
{
    public class ParameterSetBuilder
    {
        private readonly Type parameterSetType;
        private object parameterSet;
        private Dictionary<string, List<object>> parameterCollections = new Dictionary<string, List<object>>();

        public ParameterSetBuilder(Type parameterSetType, object parameterSet)
        {
            this.parameterSetType = parameterSetType;
            this.parameterSet = parameterSet;
        }

        public static ParameterSetBuilder Create(Type parameterSetType)
        {
            // Needs a public parameterless constructor, which the class, new() constraint in
            // ParameterParser ensures for the top-level type.
            var parameterSet = Activator.CreateInstance(parameterSetType);
            var collectionProperties = parameterSetType
                .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.GetCustomAttribute<ParameterAttribute>() != null)
                .Where(p => p.PropertyType.IsArray);
            var builder = new ParameterSetBuilder(parameterSetType, parameterSet);
            foreach (var property in collectionProperties)
            {
               // Keyed by property name, which matches ParameterInfo.Name so that SetValue can
               // find the list.
               builder.parameterCollections.Add(property.Name, new List<object>());
            }
            return builder;
        }

        public object Build()
        {
            foreach (var collection in parameterCollections)
            {
                var property = parameterSetType.GetProperty(collection.Key);
                // Even an empty list becomes a zero-length array, so an array parameter that was
                // never given is still assigned.
                var reflected = ReflectedArray.Create(property.PropertyType, collection.Value.Count);
                for (int i = 0; i < collection.Value.Count; i++)
                {
                    reflected[i] = collection.Value[i];
                }
                SetValue(property, reflected.ArrayObject);
            }
            return parameterSet;
        }

        internal void SetValue(ParameterInfo parameter, object value)
        {
            // Array parameters collect their values in call order, e.g. "a" then "b" become
            // string[] {"a", "b"} at Build.
            if (parameterCollections.TryGetValue(parameter.Name, out var list))
            {
                list.Add(value);
            }
            else
            {
                SetValue(parameter.Property, value);
            }
        }

        private void SetValue(PropertyInfo property, object value)
        {
            property.SetValue(parameterSet, value);
        }
    }
}
