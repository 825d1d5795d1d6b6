/*
 * Type-inspection helpers; the loops walk the base-class chain up to, but not including, object.
 */
using System;
using System.Collections.Generic;

namespace CytaDor.CommandLineParser.Utilities
{
    internal static class ReflectionExtensions
    {

        public static bool InheritsFrom<T>(this Type type)
        {
            // Uses IsAssignableFrom, so it is also true when type is T itself or implements an
            // interface T.
            return typeof(T).IsAssignableFrom(type);
        }

        public static bool InheritsFromGeneric(this Type input, Type generic)
        {
            for (; input != null && input != typeof(object); input = input.BaseType)
            {
                // Closed generics are compared by their definition, so FunctionCommand<int, Foo>
                // matches typeof(Command<,>). Interfaces are not examined.
                var cur = input.IsGenericType ? input.GetGenericTypeDefinition() : input;
                if (generic == cur)
                {
                    return true;
                }
            }

            return false;
        }

        public static Type[] GetGenericParameterTypes(this Type input, Type generic)
        {
            for (; input != null && input != typeof(object); input = input.BaseType)
            {
                var cur = input.IsGenericType ? input.GetGenericTypeDefinition() : input;
                if (generic == cur)
                {
                    // Returns the first matching ancestor's arguments, e.g. [int, Foo] in the case
                    // above; no match gives an empty array.
                    return input.GetGenericArguments();
                }
            }

            return new Type[] { };
        }

        public static IEnumerable<Type> GetAncestors(this Type input)
        {
            // Yields lazily, starting with the type itself.
            while (input != null && input != typeof(object))
            {
                yield return input;
                input = input.BaseType;
            }
        }
    }
}
