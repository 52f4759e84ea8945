/*
 * Holds a chain of link-selection steps, each an IndirectLinkPathItem over a parameter group,
 * where every item after the first is built from the item before it. The path is saved and loaded
 * as XML through its IXmlSerializable members, and Deserialize also accepts an IndirectLinkPathXML
 * document, which the private constructor turns into items. Both loaders look up each step's
 * reference and group guids through the connection's ReferenceCatalog and drop steps that do not
 * resolve. Connection must therefore be set before any item is resolved. A readable text form
 * lists the chain from its last item to its first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Permissions;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using Res = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
	[XmlRoot("LinkSelectionPath")]
	public class IndirectLinkPath : ReferencePath, IXmlSerializable
	{
		/// <summary>
		/// XmlSerializer needs this parameterless constructor to create the instance before calling
		/// ReadXml, and Connection stays unset until ReadXml assigns it.
		/// </summary>
		public IndirectLinkPath()
		{ }

		/// <summary>
		/// Создаёт экземпляр класса <see cref="IndirectLinkPath"/>.
		/// </summary>
		/// <param name="masterGroup">Связь, по которой осуществляется поиск.</param>
		public IndirectLinkPath(ParameterGroup masterGroup)
			: base(masterGroup)
		{
			// Only link groups can start a path; the check runs after the base constructor has
			// already taken the group.
			if (!MasterGroup.IsLinkGroup)
			{
				throw new InvalidOperationException("masterGroup is not link group");
			}

            Connection = MasterGroup.Connection;
        }

        /// <summary>
        /// Entries that are null, or whose reference or group guid does not resolve, are dropped,
        /// and processing goes on with the next entry.
        /// </summary>
        private IndirectLinkPath(IndirectLinkPathXML xmlObject, ServerConnection connection)
        {
            Connection = connection;
            foreach (var item in xmlObject)
            {
                if (item is null)
                {
                    continue;
                }

                var referenceInfo = Connection.ReferenceCatalog.Find(item.ReferenceGuid);
                if (referenceInfo is null)
                {
                    continue;
                }

                var group = referenceInfo.Description.GetAllGroups().Find(item.GroupGuid);
                if (group is null)
                {
                    continue;
                }

                // The first kept item is owned by the path and each later one chains to the last
                // item actually added, so a dropped entry is simply bridged over.
                var linkSelectionPathItem = Items.Count == 0
                    ? new IndirectLinkPathItem(this, group)
                    : new IndirectLinkPathItem(Items.Last() as IndirectLinkPathItem, group);

                linkSelectionPathItem.IsReadOnly = item.IsReadOnly;
                linkSelectionPathItem.IsSelectFromChilden = item.IsSelectFromChilden;

                if (!string.IsNullOrEmpty(item.Filter))
                {
                    // The filter text is parsed with the group's connection, not with the
                    // connection passed in.
                    linkSelectionPathItem.SetFilter(Filter.Deserialize(item.Filter, group.Connection));
                }

                Items.Add(linkSelectionPathItem);
            }
        }

		/// <summary>
		/// Used by Clone; copying the items is left to the base copy constructor.
		/// </summary>
		private IndirectLinkPath(IndirectLinkPath source)
			: base(source)
		{
            Connection = source.Connection;
        }

		public ServerConnection Connection { get; private set; }

		#region Реализация члена IXmlSerializable

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Expects a root element holding an Items element with LinkSelectionItem children, each
		/// carrying ReferenceGuid and GroupGuid attributes, optional ReadOnly and SelectFromChilden
		/// flags, and an optional Filter child.
		/// </summary>
		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			Connection = reader.GetConnection();

			// The empty-element flag must be read before ReadStartElement, because that call moves
			// the reader past the start tag.
			var isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmpty)
			{
				return;
			}

			reader.ReadStartElement("Items");

			// Runs until the end tag of Items, and any element other than LinkSelectionItem is
			// skipped whole.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.Name != "LinkSelectionItem")
				{
					reader.Skip();
					continue;
				}

                // A missing or malformed attribute makes the Guid constructor throw, so unlike an
                // unknown guid it stops the whole read.
                var referenceInfoGuid = new Guid(reader.GetAttribute("ReferenceGuid"));
                var referenceInfo = Connection.ReferenceCatalog.Find(referenceInfoGuid);
                if (referenceInfo is null)
                {
                    // Skip consumes the unresolved item with all its content, including any
                    // filter.
                    reader.Skip();
                    continue;
                }

                var groupGuid = new Guid(reader.GetAttribute("GroupGuid"));
				var group = referenceInfo.Description.GetAllGroups().Find(groupGuid);
				if (group is null)
				{
					reader.Skip();
                    continue;
				}

                var linkSelectionPathItem = Items.Count == 0
                    ? new IndirectLinkPathItem(this, group)
                    : new IndirectLinkPathItem(Items.Last() as IndirectLinkPathItem, group);

                // Only the exact text of true.ToString(), "True", sets a flag, so an absent
                // attribute or "true" gives false.
                linkSelectionPathItem.IsReadOnly = reader.GetAttribute("ReadOnly") == true.ToString();
                linkSelectionPathItem.IsSelectFromChilden = reader.GetAttribute("SelectFromChilden") == true.ToString();

                // The item is added before its content is read, so the filter below attaches to an
                // item that is already in the path.
                Items.Add(linkSelectionPathItem);

                var isItemEmpty = reader.IsEmptyElement;
                reader.ReadStartElement("LinkSelectionItem");

                // Only a Filter element directly inside the item is read, and ReadEndElement then
                // expects the item's end tag.
                if (!isItemEmpty)
                {
                    if (reader.Name == "Filter")
                    {
                        var filter = new Filter(Connection);
                        filter.ReadXml(reader);
                        linkSelectionPathItem.SetFilter(filter);
                    }

                    reader.ReadEndElement();
                }
            }

			// The first call closes Items and the second closes the root element.
			reader.ReadEndElement();
			reader.ReadEndElement();
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			// An empty path writes no Items element, leaving the root without content.
			if (Items.Count == 0)
			{
				return;
			}

            writer.WriteStartElement("Items");

			foreach (IndirectLinkPathItem selectionPathItem in Items)
			{
				writer.WriteStartElement("LinkSelectionItem");

                writer.WriteAttributeString("ReferenceGuid", selectionPathItem.Group.ReferenceGroup.Guid.ToString());
				writer.WriteAttributeString("GroupGuid", selectionPathItem.Group.Guid.ToString());

				// Flags are written only when true, which matches ReadXml treating a missing
				// attribute as false.
				if (selectionPathItem.IsReadOnly)
                    writer.WriteAttributeString("ReadOnly", true.ToString());
				if (selectionPathItem.IsSelectFromChilden)
					writer.WriteAttributeString("SelectFromChilden", true.ToString());

				var filter = selectionPathItem.GetFilter();

				if (filter is not null)
				{
					// The Filter wrapper is written here, and ReadXml hands the reader positioned
					// on it to Filter.ReadXml.
					writer.WriteStartElement("Filter");
					filter.WriteXml(writer);
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

        #endregion // Реализация члена IXmlSerializable

        protected override GroupPathItem CreateRootPathItem(ParameterGroup group) => new IndirectLinkPathItem(this, group);

		/// <summary>
		/// Возвращает текущий элемент пути.
		/// </summary>
		public new IndirectLinkPathItem CurrentItem => base.CurrentItem as IndirectLinkPathItem;
        /// <summary>
        /// A duplicate item is ignored; the item is appended as given, with no re-chaining to the
        /// current last item.
        /// </summary>
        public void AddItem(IndirectLinkPathItem item)
        {
            if (this.Items.Contains(item)) { return; }
            this.Items.Add(item);
        }
        /// <summary>
        /// Removing an item that is not in the path does nothing.
        /// </summary>
        public void RemoveItem(IndirectLinkPathItem item)
        {
            if (!this.Items.Contains(item)) { return; }
            this.Items.Remove(item);
        }

        #region Реализация сериализации объекта в строку

        /// <summary>
        /// Сериализует объект в строку.
        /// </summary>
        /// <returns>Сериализованный объект.</returns>
        public override string Serialize(ObjectSerializationMode mode, bool includeRootItem = false)
        {
            // Name mode returns the readable text; every other mode defers to the base and always
            // passes includeRootItem as false, whatever the caller passed.
            if (mode == ObjectSerializationMode.Name)
            {
                return SerializeToText();
            }

            return base.Serialize(mode, includeRootItem: false);
        }

        private string SerializeToText()
        {
            StringBuilder sb = new StringBuilder();
            // Goes backwards, so for items [A, B, C] the text reads C, a separator chosen by C's
            // group, B, a separator chosen by B's group, then A.
            for (int i = Count - 1; i >= 0; i--)
            {
                var item = (IndirectLinkPathItem)this[i];

                sb.Append(item.Name);
                sb.Append(" (" + Res.Texts.FromText + ": '");
                sb.Append(item.GetFromLinkText());
                sb.Append("', " + Res.Texts.ToText + ": '");
                sb.Append(item.GetToLinkText());
                sb.Append("'), [");
                sb.Append(item.IsReadOnly ? Res.Texts.StopSelectText : Res.Texts.AddDataText);
                sb.Append("]");

                if (i != 0)
                {
                    // After a link group the separator is "->" followed by a line break; otherwise
                    // it is a dot on the same line.
                    if (item.Group.IsLinkGroup)
                    {
                        sb.AppendLine("->");
                    }
                    else
                    {
                        sb.Append(".");
                    }
                }
            }

            return sb.ToString();
        }
        #endregion //Реализация сериализации объекта в строку 

        #region Работа с делегированным поиском по связям
        /// <summary>
        /// Inserts a select-from-children step after the given item, using the item's own group,
        /// or the slave group for a link group. Returns false when the item does not allow it or is
        /// not in the path.
        /// </summary>
        public bool SetNextItemAsSelectFromChilden(IndirectLinkPathItem item)
		{
			if (!item.GetCanSetNextItemAsSelectFromChilden())
			{
				return false;
			}

			ParameterGroup group;

			// A plain group is reused for the inserted step, while a link group continues with its
			// slave group.
			if (!item.Group.IsLinkGroup)
			{
				group = item.Group;
			}
			else
			{
				group = item.Group.SlaveGroup;
			}

			var index = Items.IndexOf(item);

			if (index == -1)
			{
				return false;
			}

			// The new step chains to the given item and is inserted directly after it rather than
			// at the end.
			var selectionPathItem = new IndirectLinkPathItem(item, group) { IsSelectFromChilden = true };

			Items.Insert(index + 1, selectionPathItem);

			return true;
		}

		public bool RemoveItemAsSelectFromChilden(IndirectLinkPathItem item)
		{
			// Only select-from-children steps can be removed this way; for any other item, or one
			// not in the path, the method returns false.
			if (!item.IsSelectFromChilden)
			{
				return false;
			}

			var index = Items.IndexOf(item);

			if (index == -1)
			{
				return false;
			}

			Items.RemoveAt(index);

			return true;
		}
		#endregion
		public override ReferencePath Clone()
		{
			return new IndirectLinkPath(this);
		}
        public string Serialize()
        {
            // An empty path gives an empty string without calling the serializer.
            if (Items.Count == 0) return String.Empty;

            return XmlSerializerManager.Serialize(this, Connection, true, true);
        }

        public static IndirectLinkPath Deserialize(string xml, ServerConnection connection)
        {
            // Any text containing "IndirectLinkPathXML" takes the alternative format path; the xml
            // argument must not be null, because Contains is called on it.
            if (xml.Contains("IndirectLinkPathXML"))
            {
                var linkSelectionXML = XmlSerializerManager.Deserialize<IndirectLinkPathXML>(xml, connection);

                return linkSelectionXML is not null
                    ? new IndirectLinkPath(linkSelectionXML, connection)
                    : null;
            }

            return XmlSerializerManager.Deserialize<IndirectLinkPath>(xml, connection);
        }
    }
}
