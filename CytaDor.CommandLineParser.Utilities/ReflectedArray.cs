/*
 * Creates an array of a type known only at run time, and reads or writes its elements through
 * Array.GetValue and SetValue found by reflection. ParameterSetBuilder fills one from a list and
 * assigns ArrayObject to a property.
 */
using System;
using System.Reflection;

namespace CytaDor.CommandLineParser.Utilities
{
    internal class ReflectedArray
    {
        private object array;
        private readonly MethodInfo getter;
        private MethodInfo setter;

        private ReflectedArray(object array, MethodInfo getter, MethodInfo setter)
        {
            this.array = array;
            this.getter = getter;
            this.setter = setter;
        }

        public static ReflectedArray Create(Type type, int size)
        {
            // For an array type this calls the length constructor, e.g. string[] with size 3 gives
            // three null elements.
            var array = Activator.CreateInstance(type, size);
            var setter = type.GetMethod("SetValue", new[] { typeof(object), typeof(int) });
            var getter = type.GetMethod("GetValue", new[] { typeof(int) });
            return new ReflectedArray(array, getter, setter);
        }

        public object this[int i]
        {
            get => getter.Invoke(array, new object[] { i });
            set => setter.Invoke(array, new object[] { value, i });
        }

        public object ArrayObject => array;
    }
}
