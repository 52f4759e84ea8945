// Stand-in for SelroLiaAPI (the CAD program's API): the document's structure elements (typed
// elements with parameter values, methods and links to other objects). Plain holders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.Model.Structure
{
    public class StructureElements
    {
        public List<Element> Elements { get; } = new List<Element>();

        public List<ElementType> Types { get; } = new List<ElementType>();

        public IEnumerable<Element> GetElements() => Elements;

        public IEnumerable<ElementType> GetTypes() => Types;
    }

    public abstract class StructureObject : ModelObject
    {
        protected StructureObject(Document document) : base(document)
        {
        }

        public Guid UID { get; set; }

        public string SystemName { get; set; }

        protected Dictionary<string, ElementValue> Values { get; } = new Dictionary<string, ElementValue>();

        public ElementValue this[string systemName] => Values.TryGetValue(systemName, out var value) ? value : null;

        public ElementValue this[Guid parameterId] => Values.Values.FirstOrDefault(v => v.Parameter?.ID == parameterId);

        public ElementValue GetValue(string systemName) => this[systemName];
    }

    public class Element : StructureObject
    {
        public Element(Document document, ElementType elementType) : base(document)
        {
            ElementType = elementType;
        }

        public ElementType ElementType { get; }

        public override ObjectType GroupType => ObjectType.Element;

        public List<LinkedObjectInfo> LinkedObjects { get; } = new List<LinkedObjectInfo>();

        public IEnumerable<LinkedObjectInfo> GetLinkedObjects() => LinkedObjects;
    }

    public class ElementType : StructureObject
    {
        public ElementType(Document document) : base(document)
        {
        }

        public ElementType ParentType { get; set; }

        public bool IsEnum { get; set; }

        public bool IsAbstract { get; set; }

        public List<ParameterInfo> Parameters { get; } = new List<ParameterInfo>();

        public List<MethodInfo> Methods { get; } = new List<MethodInfo>();

        public bool IsSubtypeOf(string systemName) =>
            SystemName == systemName || (ParentType != null && ParentType.IsSubtypeOf(systemName));

        public IEnumerable<ParameterInfo> GetParameters(bool inherited) =>
            inherited && ParentType != null ? ParentType.GetParameters(true).Concat(Parameters) : Parameters;

        public IEnumerable<MethodInfo> GetMethods(bool inherited) =>
            inherited && ParentType != null ? ParentType.GetMethods(true).Concat(Methods) : Methods;
    }

    public class MemberInfo
    {
        public Guid ID { get; set; }
        public string SystemName { get; set; }
        public string DisplayName { get; set; }
        public bool IsAuxiliary { get; set; }
        public bool IsStatic { get; set; }
    }

    public class ParameterInfo : MemberInfo
    {
        public Guid ReferenceTypeID { get; set; }
    }

    public class MethodInfo : MemberInfo
    {
    }

    public class TypeValue
    {
        public ParameterInfo Parameter { get; set; }
        public object AsObject { get; set; }
        public string AsString => AsObject?.ToString();
        public ParameterInfo GetParameterInfo() => Parameter;
    }

    public class ElementValue : TypeValue
    {
        public Variable AttachedVariable { get; set; }
        public TypeValue AsEnumValue { get; set; }
    }

    public class LinkDescriptor : StructureObject
    {
        public LinkDescriptor(Document document) : base(document)
        {
        }

        public string LinkName { get; set; }

        public string LinkBackName { get; set; }
    }

    public class LinkedObjectInfo
    {
        public LinkDescriptor LinkDescriptor { get; set; }

        public ModelObject LinkedObject { get; set; }
    }
}
