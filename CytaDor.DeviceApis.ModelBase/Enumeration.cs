using System;
using System.Linq;
using System.Reflection;

namespace CytaDor.DeviceApis.ModelBase
{
    /// <summary>
    /// A named value whose instances are the public static fields of its class. Equal when type and
    /// Id are equal.
    /// </summary>
    public abstract class Enumeration<TId, TSelf>
        where TSelf : Enumeration<TId, TSelf>
    {
        protected Enumeration(TId id, string name)
        {
            Id = id;
            Name = name;
        }

        public TId Id { get; }

        public string Name { get; }

        /// <summary>
        /// Searches the public static fields of <paramref name="type"/> for an instance with the id.
        /// </summary>
        public static Option<TSelf> Find(Type type, TId id) =>
            type.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => typeof(TSelf).IsAssignableFrom(field.FieldType))
                .Select(field => (TSelf) field.GetValue(null))
                .FirstOrNone(item => item != null && item.Id.Equals(id));

        public static Option<T> Find<T>(TId id) where T : TSelf => Find(typeof(T), id).Cast<T>();

        public override bool Equals(object obj) =>
            obj is Enumeration<TId, TSelf> other && other.GetType() == GetType() && Id.Equals(other.Id);

        public override int GetHashCode() => Id.GetHashCode();

        public override string ToString() => Name;
    }

    /// <summary>
    /// An enumeration with an integer id.
    /// </summary>
    public abstract class Enumeration : Enumeration<int, Enumeration>
    {
        protected Enumeration(int id, string name) : base(id, name)
        {
        }
    }
}
