/*
 * Describes one column of a structure configuration: its Guid, display name, visibility, order,
 * and edit and dynamic flags, with XML round-tripping through IXmlSerializable. Four fixed Guids
 * mark system columns, and the full constructor replaces their names with localized texts.
 * Changing IsDynamic through its property calls UpdateDynamicColumnData on the owning
 * StructureConfigurationData. The constructor and ReadXml set the backing field directly and skip
 * that call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    /// <summary>
    /// Колонка структуры.
    /// </summary>
    public sealed class StructureColumn : IXmlSerializable
    {
        public static class SystemColumns
        {
            public static readonly Guid IconColumn = new Guid("729EC811-8920-425E-8A7C-51376112F25D");
            public static readonly Guid StateColumn = new Guid("9C1FB1E4-9FD2-4EE5-9E64-A6A7DBCC737E");

            public static readonly Guid DesignContextChangesColumn = new Guid("70AAD0FD-5748-4E9D-BF7F-68CEBAB6E7FD");
            public static readonly Guid DesignContextConflictColumn = new Guid("D50BC2A2-D8FE-4E9F-8D2C-8CE960A270A9");

            /// <summary>
            /// Lists the four system column ids; ReadXml uses this list to recompute IsSystem from
            /// a loaded Id.
            /// </summary>
            public static IEnumerable<Guid> All()
            {
                yield return IconColumn;
                yield return StateColumn;
                yield return DesignContextChangesColumn;
                yield return DesignContextConflictColumn;
            }
        }

        #region Конструкторы.

        /// <summary>
        /// Only the owner is set here; Id and the other properties keep their defaults until
        /// ReadXml fills them.
        /// </summary>
        public StructureColumn(StructureConfigurationData owner)
        {
            _owner = owner;
        }

        public StructureColumn(StructureConfigurationData parentCollection, Guid id, string name, bool isDynamic = false, bool allowEdit = true) : this(parentCollection)
        {
            _isDynamic = isDynamic;

            Id = id;
            Name = name;

            AllowEdit = allowEdit;

            // For a system id, the name argument is replaced by its localized text and IsSystem is
            // set. Any other id keeps the given name, and IsSystem stays false.
            switch (id)
            {
                case var _ when id == SystemColumns.IconColumn:
                {
                    IsSystem = true;
                    Name = Texts.Icon;
                    return;
                }
                case var _ when id == SystemColumns.StateColumn:
                {
                    IsSystem = true;
                    Name = Texts.State;
                    return;
                }
                case var _ when id == SystemColumns.DesignContextChangesColumn:
                {
                    IsSystem = true;
                    Name = Texts.DesignContextChangesText;
                    return;
                }
                case var _ when id == SystemColumns.DesignContextConflictColumn:
                {
                    IsSystem = true;
                    Name = Texts.ConflictText;
                    return;
                }
            }
        }

        #endregion

        #region Поля.

        private StructureConfigurationData _owner;

        #endregion

        #region Свойства.

        public Guid Id { get; private set; }
        public string Name { get; set; }
        public bool IsHidden { get; set; }
        public int Index { get; set; }
        public bool IsSystem { get; private set; }

        private bool _isDynamic;
        public bool IsDynamic
        {
            get { return _isDynamic; }
            set
            {
                // The owner is notified only on an actual change, and _owner must be non-null for
                // that call.
                if (_isDynamic != value)
                {
                    _isDynamic = value;
                    _owner.UpdateDynamicColumnData(this);
                }
            }
        }

        public bool AllowEdit { get; set; }

        #endregion

        #region Методы.

        /// <summary>
        /// Id and IsSystem are not copied. IsDynamic goes through its setter, so the owner is
        /// notified when the flag changes, and a null source leaves this column unchanged.
        /// </summary>
        public void CopyPropertiesFrom(StructureColumn column)
        {
            if (column == null)
                return;

            Name = column.Name;
            IsDynamic = column.IsDynamic;
            AllowEdit = column.AllowEdit;
            IsHidden = column.IsHidden;
            Index = column.Index;
        }
        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // If the reader has no further node, the column keeps its current values.
            if (!reader.Read())
                return;

            Id = reader.GetGuidAttribute("Id");
            Name = reader.GetAttribute("Name");
            IsHidden = reader.GetBoolAttribute("IsHidden");
            Index = reader.GetIntAttribute("Index");
            _isDynamic = reader.GetBoolAttribute("IsDynamic");
            AllowEdit = reader.GetBoolAttribute("AllowEdit");

            // IsSystem is recomputed from Id, but unlike in the constructor the stored Name is
            // kept instead of being replaced by the localized text.
            IsSystem = SystemColumns.All().Any(sId => sId == Id);
        }

        public void WriteXml(XmlWriter writer)
        {
            // These attributes mirror the ones ReadXml reads; IsSystem is not written because it
            // is derived from Id on load.
            writer.WriteAttribute("Id", Id, Guid.Empty);
            writer.WriteAttribute("Name", Name);
            writer.WriteAttribute("IsDynamic", IsDynamic);
            writer.WriteAttribute("AllowEdit", AllowEdit);
            writer.WriteAttribute("IsHidden", IsHidden);
            writer.WriteAttribute("Index", Index);
        }

        #endregion
    }
}
