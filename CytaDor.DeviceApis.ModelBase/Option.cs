/*
 * Models a value that may be missing: a struct holding a value and an IsSome flag, whose default
 * is None. Null never becomes Some, because Some throws on it while From and the implicit
 * conversion turn it into None. Since an option enumerates as zero or one item, SelectMany
 * flattens a sequence of options into its present values, which is how WhereSome and GetAllSome
 * work. The static Option class and the extension methods build options from values and from
 * sequences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.ModelBase
{
    /// <summary>
    /// Parses input into output; false when the input does not parse.
    /// </summary>
    public delegate bool TryParse<in TInput, TOutput>(TInput input, out TOutput output);

    /// <summary>
    /// A value that may be missing. Enumerates as zero or one item, so LINQ works on it.
    /// </summary>
    public readonly struct Option<T> : IEnumerable<T>, IEquatable<Option<T>>
    {
        private readonly T value;

        /// <summary>
        /// This constructor is the only place that sets IsSome, so every Some holds the value
        /// passed here.
        /// </summary>
        private Option(T value)
        {
            this.value = value;
            IsSome = true;
        }

        public bool IsSome { get; }

        public bool IsNone => !IsSome;

        public static Option<T> Some(T value) =>
            value == null ? throw new ArgumentNullException(nameof(value)) : new Option<T>(value);

        /// <summary>
        /// default leaves IsSome false and value at default(T), so any two Nones are equal.
        /// </summary>
        public static Option<T> None() => default;

        /// <summary>
        /// Some for a non-null value, None for null.
        /// </summary>
        public static Option<T> From(T value) => value == null ? None() : new Option<T>(value);

        /// <summary>
        /// A parse that returns true but yields null still gives None, because the result goes
        /// through From.
        /// </summary>
        public static Option<T> From<TInput>(TryParse<TInput, T> tryParse, TInput input) =>
            tryParse(input, out var result) ? From(result) : None();

        public static IEnumerable<T> GetAllSome(IEnumerable<Option<T>> options) => options.WhereSome();

        public static implicit operator Option<T>(T value) => From(value);

        /// <summary>
        /// On None, result is set to default(T), the value a None holds.
        /// </summary>
        public bool TryGet(out T result)
        {
            result = value;
            return IsSome;
        }

        /// <summary>
        /// If map returns null the result is None, not Some(null).
        /// </summary>
        public Option<TResult> Map<TResult>(Func<T, TResult> map) =>
            IsSome ? Option<TResult>.From(map(value)) : Option<TResult>.None();

        /// <summary>
        /// Gives None when the value is not a TResult; for example, an Option&lt;object&gt; holding
        /// "x" cast to int is None.
        /// </summary>
        public Option<TResult> Cast<TResult>() =>
            IsSome && value is TResult result ? Option<TResult>.From(result) : Option<TResult>.None();

        public void WhenSome(Action<T> action)
        {
            if (IsSome)
            {
                action(value);
            }
        }

        public void When(Action<T> some, Action none)
        {
            if (IsSome)
            {
                some(value);
            }
            else
            {
                none();
            }
        }

        public T SomeOr(T other) => IsSome ? value : other;

        /// <summary>
        /// The fallback function runs only on None, so a costly default is built only when needed.
        /// </summary>
        public T SomeOr(Func<T> other) => IsSome ? value : other();

        public T SomeOrDefault() => IsSome ? value : default;

        public T SomeOrThrow(Func<Exception> exception) => IsSome ? value : throw exception();

        /// <summary>
        /// The value followed by next(value), next(next(value)) … until next gives None.
        /// </summary>
        public IEnumerable<T> Unfold(Func<T, Option<T>> next)
        {
            // Evaluation is lazy: next runs only when the caller asks for the following item. A
            // next that never gives None makes the sequence endless.
            for (var current = this; current.IsSome; current = next(current.value))
            {
                yield return current.value;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            if (IsSome)
            {
                yield return value;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Nones are equal regardless of the value field. Some values compare with the default
        /// comparer for T.
        /// </summary>
        public bool Equals(Option<T> other) =>
            IsSome == other.IsSome && (!IsSome || EqualityComparer<T>.Default.Equals(value, other.value));

        public override bool Equals(object obj) => obj is Option<T> other && Equals(other);

        public override int GetHashCode() => IsSome ? EqualityComparer<T>.Default.GetHashCode(value) : 0;

        public static bool operator ==(Option<T> a, Option<T> b) => a.Equals(b);

        public static bool operator !=(Option<T> a, Option<T> b) => !a.Equals(b);

        public override string ToString() => IsSome ? $"Some({value})" : "None";
    }

    /// <summary>
    /// Factory methods, meant for <c>using static</c>.
    /// </summary>
    public static class Option
    {
        public static Option<T> Some<T>(T value) => Option<T>.Some(value);

        public static Option<T> None<T>() => Option<T>.None();

        public static Option<T> From<T>(T value) => Option<T>.From(value);
    }

    public static class OptionEnumerableExtensions
    {
        public static Option<T> FirstOrNone<T>(this IEnumerable<T> source)
        {
            foreach (var item in source)
            {
                // Returns at the first item, so a null first item gives None even when later items
                // are not null.
                return Option<T>.From(item);
            }
            return Option<T>.None();
        }

        public static Option<T> FirstOrNone<T>(this IEnumerable<T> source, Func<T, bool> predicate) =>
            source.Where(predicate).FirstOrNone();

        public static IEnumerable<T> WhereSome<T>(this IEnumerable<Option<T>> source) =>
            source.SelectMany(option => option);
    }
}
