/*
 * Represents a person row that adds a bar code to the base item, plus a shared equality comparer
 * keyed only on ID.
 */
namespace Lantano.Maintenance.Core.Entities
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    public class Person : Item
    {
        internal Person(XElement row) : base(row)
        {
            BarCode = row.AttributeAsString("BarCode");
        }

        public string BarCode { get; private set; }

        public static IEqualityComparer<Person> Comparer { get; } = new PersonComparer();

        public enum FilterFlag
        {
            Standard = 1,
            WithLocationOnly = 2,
            Coordinator =3,
            External =4
        }

        /// <summary>
        /// Two persons are equal only when both IDs are non-empty and identical; a null person or
        /// an empty or null ID never matches, not even the same instance.
        /// </summary>
        private class PersonComparer : IEqualityComparer<Person>
        {
            public bool Equals(Person x, Person y)
            {
                if (string.IsNullOrEmpty(x?.ID) || string.IsNullOrEmpty(y?.ID))
                {
                    return false;
                }

                return x.ID == y.ID;
            }

            public int GetHashCode(Person person)
            {
                // An empty or null ID hashes to 0, which agrees with Equals because unequal
                // persons may share a hash.
                if (!string.IsNullOrEmpty(person.ID))
                {
                    return person.ID.GetHashCode();
                }

                return 0;
            }
        }
    }
}
