using System;
using System.Collections.Concurrent;

namespace ni.utils.str
{
    /// <summary>
    /// Interned immutable string. There is one Str per text, so two Str with the same text are the same
    /// object: they are compared by reference (==, !=, ReferenceEquals) and used as dictionary keys.
    /// Creation is thread-safe (Str are made from the async worker thread too).
    /// </summary>
    public sealed class Str : IComparable, IComparable<Str>
    {
        private static readonly ConcurrentDictionary<string, Str> myPool =
            new ConcurrentDictionary<string, Str>(StringComparer.Ordinal);

        private static readonly Func<string, Str> myFactory = text => new Str(text);

        public static readonly Str Empty = create(string.Empty);

        private readonly string myString;

        // lower-case twin, made on the first toLower() call
        private Str myLower;

        private Str(string text)
        {
            myString = text;
        }

        /// <summary>The text.</summary>
        public string String
        {
            get { return myString; }
        }

        /// <summary>The interned Str for the text, made on first use; "" gives Empty, null gives null.</summary>
        public static Str create(string text)
        {
            if (text == null)
            {
                return null;
            }

            return myPool.GetOrAdd(text, myFactory);
        }

        /// <summary>The Str already interned for the text, or null when none was created.</summary>
        public static Str get(string text)
        {
            if (text == null)
            {
                return null;
            }

            Str result;
            myPool.TryGetValue(text, out result);
            return result;
        }

        public static bool isNullOrEmpty(Str value)
        {
            return value == null || value.myString.Length == 0;
        }

        /// <summary>Splits the text like string.Split (empty parts are kept); the parts are interned.</summary>
        public Str[] split(params char[] separators)
        {
            string[] parts = myString.Split(separators);
            Str[] result = new Str[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                result[i] = create(parts[i]);
            }
            return result;
        }

        /// <summary>The interned Str of the text in lower case (invariant culture).</summary>
        public Str toLower()
        {
            Str lower = myLower;
            if (lower == null)
            {
                lower = create(myString.ToLowerInvariant());
                myLower = lower;
            }
            return lower;
        }

        /// <summary>The interned Str of the text with every oldValue replaced by newValue.</summary>
        public Str replace(string oldValue, string newValue)
        {
            return create(myString.Replace(oldValue, newValue));
        }

        /// <summary>True for a localization key: text wrapped in '%', e.g. "%CompanyName%".</summary>
        public bool isValidLocalizationKey()
        {
            return myString.Length > 2 && myString[0] == '%' && myString[myString.Length - 1] == '%';
        }

        public override string ToString()
        {
            return myString;
        }

        /// <summary>Ordinal order of the texts; null sorts first.</summary>
        public int CompareTo(Str other)
        {
            if (ReferenceEquals(other, this))
            {
                return 0;
            }

            if (other == null)
            {
                return 1;
            }

            return string.CompareOrdinal(myString, other.myString);
        }

        public int CompareTo(object obj)
        {
            if (obj != null && !(obj is Str))
            {
                throw new ArgumentException("Object must be of type Str", "obj");
            }

            return CompareTo((Str)obj);
        }
    }
}
