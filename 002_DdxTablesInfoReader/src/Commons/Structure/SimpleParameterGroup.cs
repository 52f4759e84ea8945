/*
 * Represents one table's serializable description: its table name, caption, Guid, schema version,
 * field list and sets of index and foreign key names. The factory fills everything but the index
 * and foreign key sets from a ParameterGroup, and those sets stay empty from the constructor.
 * Merge folds another description with the same Guid into this one and requires this one to be at
 * least as new.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;

using System.Xml.Serialization;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;

namespace DdxTablesInfoReader.Commons.Structure
{
    [Serializable]
    [DebuggerDisplay("'{Caption}' ('{TableName}')")]
    [DataContract]
    public class SimpleParameterGroup
    {
        #region Properties

        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute("tableName")]
        public string TableName { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute("caption")]
        public string Caption { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        [XmlAttribute("guid")]
        public Guid Guid { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        [XmlAttribute("schema")]
        public int SchemaVersion { get; set; }

        #endregion

        #region Collections

        [DataMember(Order = 5, EmitDefaultValue = false)]
        [XmlArray]
        public virtual List<SimpleFieldInfo> Fields { get; set; }

        [DataMember( Order = 6, EmitDefaultValue = false )]
        [XmlArray]
        public virtual HashSet<string> Indexes { get; set; }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        [XmlArray]
        public virtual HashSet<string> ForeignKeys { get; set; }

        #endregion

        #region Methods

        public override string ToString()
        {
            return Caption;
        }

        /// <summary>
        /// These need the collections to be non-null, as the constructor leaves them. A collection
        /// set to null makes the matching property throw NullReferenceException.
        /// </summary>
        public bool EmptyFields { get { return Fields.Count == 0; } }

        public bool EmptyIndexes { get { return Indexes.Count == 0; } }

        public bool EmptyForeignKeys { get { return ForeignKeys.Count == 0; } }

        #endregion

        #region Constructors

        public SimpleParameterGroup()
        {
            Fields      = new List<SimpleFieldInfo>( 16 );
            Indexes     = new HashSet<string>( 8 );
            ForeignKeys = new HashSet<string>( 1 );
        }

        #endregion

        #region Methods

        /// <summary>
        /// Throws when the Guids differ or when this group is older than the incoming one; equal
        /// versions are allowed. Fields are matched by FieldName, ignoring case. Unmatched fields
        /// are added as the same object, and matched ones go through SimpleFieldInfo.Merge, which
        /// takes the incoming values only if that field's own version is higher.
        /// </summary>
        public void Merge( SimpleParameterGroup withParameterGroup )
        {
            if ( withParameterGroup is null )
                throw new ArgumentNullException( nameof( withParameterGroup ) );

            if ( Guid != withParameterGroup.Guid )
                throw new InvalidOperationException( $"'{Caption}' ({Guid}) not equal to '{withParameterGroup.Caption}' ({withParameterGroup.Guid})" );

            if ( SchemaVersion < withParameterGroup.SchemaVersion )
                throw new InvalidOperationException( $"'{Caption}' ({SchemaVersion}) has older version than '{withParameterGroup.Caption}' ({withParameterGroup.SchemaVersion})" );

            if ( withParameterGroup.Fields.Count > 0 )
            {
                foreach ( var withFieldInfo in withParameterGroup.Fields )
                {
                    var field = Fields.Find( fieldName => string.Equals( fieldName.FieldName, withFieldInfo.FieldName, StringComparison.OrdinalIgnoreCase ) );

                    if ( field == null )
                    {
                        Fields.Add( withFieldInfo );
                    }
                    else
                    {
                        field.Merge( withFieldInfo );
                    }
                }
            }

            // HashSet.Add ignores names already present, so indexes and foreign keys end up as a
            // union. The sets use the default string comparer, which is case-sensitive.
            withParameterGroup.Indexes.ForEach( index => { Indexes.Add( index ); } );

            withParameterGroup.ForeignKeys.ForEach( foreignKey => { ForeignKeys.Add( foreignKey ); } );
        }

        #endregion
    }

    public static class SimpleParameterGroupsFactory
    {
        public static SimpleParameterGroup Build(ParameterGroup parameterGroup, int schemaVersion)
        {
            if( parameterGroup is null )
                throw new ArgumentNullException( nameof( parameterGroup ) );

            // Every field in the built group gets the same schemaVersion as the group, and Fields
            // replaces the empty list the constructor created.
            return new SimpleParameterGroup
            {
                Caption       = parameterGroup.Caption,
                Guid          = parameterGroup.Key.Guid,
                TableName     = parameterGroup.TableName,
                SchemaVersion = schemaVersion,
                Fields        = SimpleFieldsInfoFactory.BuildFieldsList( parameterGroup, schemaVersion )
            };
        }
    }
}
