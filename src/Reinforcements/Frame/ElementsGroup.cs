/*
 * Splits a collection into subgroups of elements that a comparison ranks as equal, then allows
 * lookup and ordering of those subgroups by tag. The constructor copies and sorts the input, then
 * starts a new Subgroup each time an element compares unequal to the one before it. Each Subgroup
 * carries a Tag that Keys, Sort, the indexer and ToString use. The constructor leaves every Tag at
 * its default.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Reinforcements.Frame
{
    public class ElementsGroup<TagType, ElementType> : IEnumerable where TagType : IComparable<TagType>
    {
        private List<Subgroup> _subGroups;

        public List<TagType> Keys
        {
            get
            {
                // A new list is built on each call, in current subgroup order. Subgroups with
                // equal tags give repeated keys.
                List<TagType> keys = new List<TagType>();
                foreach (Subgroup group in _subGroups)
                {
                    keys.Add(group.Tag);
                }
                return keys;
            }
        }
        public int Count
        {
            get
            {
                return _subGroups.Count;
            }
        }

        public ElementsGroup(IEnumerable<ElementType> elementsList, Comparison<ElementType> elementComparisonMethod)
        {
            _subGroups = new List<Subgroup>();
            // Sorting a copy leaves the caller's collection in its order. List.Sort is not stable,
            // so the order inside one subgroup need not match the input.
            List<ElementType> sortedElements = new List<ElementType>(elementsList);
            sortedElements.Sort(elementComparisonMethod);
            ElementType previousElement = default(ElementType);
            // This first Subgroup is never stored. On the first element, Count == 0 forces a fresh
            // group, and empty input yields zero subgroups.
            Subgroup currentGroup = new Subgroup();
            foreach (ElementType element in sortedElements)
            {
                // The Count == 0 test short-circuits, so the default previousElement is never
                // compared. Example: 3,1,3,2 under numeric order sorts to 1,2,3,3, giving groups
                // [1], [2], [3,3].
                if (_subGroups.Count == 0 || elementComparisonMethod(element, previousElement) != 0)
                {
                    currentGroup = new Subgroup();
                    _subGroups.Add(currentGroup);
                }
                currentGroup.Add(element);
                previousElement = element;
            }
        }

        private static int CompareGroup(Subgroup group1, Subgroup group2)
        {
            return group1.Tag.CompareTo(group2.Tag);
        }

        public void Sort()
        {
            // Reorders subgroups by Tag through CompareGroup. Subgroups whose tags compare equal
            // have no guaranteed relative order.
            _subGroups.Sort(CompareGroup);
        }

        public override string ToString()
        {
            string result = string.Empty;
            foreach (Subgroup group in _subGroups)
            {
                // A null tag prints as "(null)". Each element then follows on its own tab-indented
                // line.
                if (group.Tag == null)
                {
                    result = result + "(null)" + Environment.NewLine;
                }
                else
                {
                    result = result + group.Tag.ToString() + Environment.NewLine;
                }
                foreach (ElementType element in group)
                {
                    result = result + "\t" + element.ToString() + Environment.NewLine;
                }
            }
            return result;
        }

        public IEnumerator<Subgroup> GetEnumerator()
        {
            // Enumeration yields Subgroup objects in their current order. The non-generic
            // GetEnumerator below returns this same enumerator.
            return _subGroups.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public List<ElementType> this[TagType key]
        {
            get
            {
                // Elements of every subgroup whose tag compares equal to key are merged into a new
                // list. With no match, an empty list is returned.
                List<ElementType> elements = new List<ElementType>();
                foreach (Subgroup group in _subGroups)
                {
                    if (group.Tag.CompareTo(key) == 0)
                    {
                        foreach (ElementType element in group)
                        {
                            elements.Add(element);
                        }
                    }
                }
                return elements;
            }
            set
            {
                foreach (Subgroup group in _subGroups)
                {
                    if (group.Tag.CompareTo(key) == 0)
                    {
                        // Each matching subgroup is given the same list reference as its elements.
                        // When no tag matches, nothing changes.
                        group.Elements = value;
                    }
                }
            }
        }

        public class Subgroup : IEnumerable<ElementType>, IEnumerable
        {
            /// <summary>
            /// The public setter lets the indexer swap a whole element list in one assignment.
            /// </summary>
            public List<ElementType> Elements { get; set; }
            public TagType Tag { get; set; }

            public Subgroup()
            {
                this.Elements = new List<ElementType>();
            }

            public void Add(ElementType element)
            {
                Elements.Add(element);
            }

            public IEnumerator<ElementType> GetEnumerator()
            {
                return Elements.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
