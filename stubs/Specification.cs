// Stand-in for the CAD host's reinforcement module: the structure of the element specification
// (sections and the item types they list), kept in the project's settings.
using System.Collections.Generic;
using System.Linq;
using Multicad.DatabaseServices;

namespace Multicad.Reinforcements.UI.SpecificationSettings
{
    public class ElementsSpecificationStructure : Record
    {
        internal ElementsSpecificationStructure(PropertyBag bag) : base(bag) { Keep(); }
        public int SectionsCount { get { return List("Sections").Count; } }
        public ElementsSpecificationSection GetSection(int index) { return new ElementsSpecificationSection((PropertyBag)List("Sections")[index]); }
        public int AddSection()
        {
            List("Sections").Add(new PropertyBag());
            return SectionsCount - 1;
        }
    }

    public class ElementsSpecificationSection : Record
    {
        internal ElementsSpecificationSection(PropertyBag bag) : base(bag) { }
        public bool Erased { get { return Get("Erased", false); } set { Set("Erased", value); } }
        /// <summary>The section's title; null for a section without one.</summary>
        public string Header { get { return Get<string>("Header", null); } set { Set("Header", value); } }
        public int Order { get { return Get("Order", 0); } set { Set("Order", value); } }
        public int ElementTypesCount { get { return List("Types").Count; } }
        public ElementTypeInfo GetElementType(int index) { return new ElementTypeInfo((PropertyBag)List("Types")[index]); }
        public int AddElementType()
        {
            List("Types").Add(new PropertyBag());
            return ElementTypesCount - 1;
        }
    }

    public class ElementTypeInfo : Record
    {
        internal ElementTypeInfo(PropertyBag bag) : base(bag) { }
        public bool Erased { get { return Get("Erased", false); } set { Set("Erased", value); } }
        public bool HasType { get { return Get("HasType", false); } set { Set("HasType", value); } }
        public Item.ItemType Type { get { return GetType("Type"); } set { Set("Type", value.ToString()); } }
        public bool HasSubType { get { return Get("HasSubType", false); } set { Set("HasSubType", value); } }
        public string SubType { get { return Get("SubType", ""); } set { Set("SubType", value); } }
        public int Order { get { return Get("Order", 0); } set { Set("Order", value); } }
    }
}
