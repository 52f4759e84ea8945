using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.InclusionRules
{
	/// <summary>
	/// Элемент правила включения (работа, позиция, ресурс, технология, операция, параметры операции):
	/// принадлежит коллекции элементов правила и хранится в её XML.
	/// </summary>
	public abstract class InclusionRuleElement : IXmlSerializable
	{
		protected InclusionRuleElement(InclusionRuleElementsCollection owner)
		{
			Owner = owner;
		}

		public InclusionRuleElementsCollection Owner { get; }

		/// <summary>
		/// Название элемента (пункта) правила; хранится атрибутом Name его XML.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Путь от исходного объекта к объектам, по которым работает элемент; null — сам исходный объект.
		/// </summary>
		public ReferencePath ObjectsPath { get; set; }

		/// <summary>
		/// Фильтр объектов, найденных по пути.
		/// </summary>
		public Filter Filter { get; set; }

		/// <summary>
		/// Группа параметров справочника-источника правила.
		/// </summary>
		protected ParameterGroup GetSourceGroup()
		{
			return Owner.MasterObject.SourceReference;
		}

		/// <summary>
		/// Группа, к которой приводит путь: группа последнего элемента-группы пути, иначе корневая.
		/// </summary>
		public static ParameterGroup GetParameterGroup(ReferencePath path)
		{
			if (path == null)
				return null;

			for (int i = path.Count - 1; i >= 0; i--)
			{
				if (path[i] is GroupPathItem groupItem)
					return groupItem.Group;
				if (path[i] is ExtendedGroupPathItem extendedGroupItem)
					return extendedGroupItem.Group;
			}

			return path.MasterGroup;
		}

		protected static ReferencePath ReadReferencePath(XmlReader reader, string name, ParameterGroup group)
		{
			string attribute = reader.GetAttribute(name);
			return !string.IsNullOrEmpty(attribute) && ReferencePath.TryParse(attribute, group, out var path) ? path : null;
		}

		protected static void WriteReferencePath(XmlWriter writer, string name, ReferencePath path)
		{
			if (path != null)
				writer.WriteAttributeString(name, path.Serialize());
		}

		protected abstract void ReadXml(XmlReader reader);

		protected abstract void WriteXml(XmlWriter writer);

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			Name = reader.GetAttribute("Name");
			ReadXml(reader);
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			if (!string.IsNullOrEmpty(Name))
				writer.WriteAttributeString("Name", Name);
			WriteXml(writer);
		}
	}
}
