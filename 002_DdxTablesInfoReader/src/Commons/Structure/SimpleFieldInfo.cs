/*
 * Describes database columns in a serializable form and builds those descriptions from parameter
 * groups, parameters and the system field enums. SimpleFieldInfo carries one column's name, type,
 * length, nullability and schema version, and its Merge lets a higher schema version overwrite a
 * lower one. SimpleFieldsInfoFactory turns user parameters into new instances. It keeps system and
 * link system field descriptions in static dictionaries per enum value and applies per-field type
 * overrides on top of an Int template.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;

namespace DdxTablesInfoReader.Commons.Structure
{
    [Serializable]
    [DebuggerDisplay("[{ParameterType}] '{FieldName}' [{SchemaVersion}]")]
    [DataContract]
    public class SimpleFieldInfo
    {
        /// <summary>
        /// XmlSerializer omits an attribute whose value equals its DefaultValue.
        /// EmitDefaultValue=false does the same for data contracts when a member holds the CLR
        /// default of its type.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        [DefaultValue("")]
        [XmlAttribute("name")]
        public string FieldName { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [DefaultValue(0)]
        [XmlAttribute("id")]
        public int Id { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        [DefaultValue("00000000-0000-0000-0000-000000000000")]
        [XmlAttribute("guid")]
        public string Guid { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        [DefaultValue(ParameterTypeId.Int)]
        [XmlAttribute("type")]
        public ParameterTypeId ParameterType { get; set; } = ParameterTypeId.Int;

        [DataMember(Order = 5, EmitDefaultValue = false)]
        [DefaultValue(0)]
        [XmlAttribute("length")]
        public int Length { get; set; }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        [DefaultValue("")]
        [XmlAttribute("format")]
        public string Format { get; set; }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        [XmlAttribute("nullable")]
        public bool Nullable { get; set; }

        [DataMember(Order = 8, EmitDefaultValue = false)]
        [DefaultValue(false)]
        [XmlAttribute("isPk")]
        public bool Identity { get; set; }

        /// <summary>
        /// Merge compares this value to decide which description wins. New instances, including the
        /// system field templates, start at the class default.
        /// </summary>
        [DataMember(Order = 9, EmitDefaultValue = false)]
        [DefaultValue(13000)]
        [XmlAttribute("schema")]
        public int SchemaVersion { get; set; } = 13000;

        [DataMember(Order = 10, EmitDefaultValue = false)]
        [DefaultValue("")]
        [XmlAttribute("caption")]
        public string Caption { get; set; }

        public override string ToString()
        {
            return FieldName;
        }

        /// <summary>
        /// Copies the other description only when its SchemaVersion is strictly higher. For
        /// example, 13000 merged with 13500 takes all values and becomes 13500, while an equal or
        /// lower version leaves this instance unchanged. FieldName, Id and Guid are never copied.
        /// </summary>
        public void Merge( SimpleFieldInfo withSimpleField )
        {
            if( withSimpleField is null )
                throw new ArgumentNullException( nameof( withSimpleField ) );

            if( SchemaVersion >= withSimpleField.SchemaVersion )
                return;

            ParameterType = withSimpleField.ParameterType;
            Length = withSimpleField.Length;
            Format = withSimpleField.Format;
            Nullable = withSimpleField.Nullable;
            Identity = withSimpleField.Identity;
            SchemaVersion = withSimpleField.SchemaVersion;
            Caption = withSimpleField.Caption;
        }
    }

    /// <summary>
    /// System and link system field descriptions are kept per enum value in the two static
    /// dictionaries through GetOrAdd, while user parameters get a new instance on every call.
    /// </summary>
    public static class SimpleFieldsInfoFactory
    {
        private static readonly Dictionary<SystemFields, SimpleFieldInfo> _systemSimpleFields = new Dictionary<SystemFields, SimpleFieldInfo>( AdvancedEnumsExtensions.EnumHelper<SystemFields>.AllValues.Length );
        private static readonly Dictionary<LinkSystemFields, SimpleFieldInfo> _linkSsystemSimpleFields = new Dictionary<LinkSystemFields, SimpleFieldInfo>( AdvancedEnumsExtensions.EnumHelper<LinkSystemFields>.AllValues.Length );

        /// <summary>
        /// Puts system fields first, then user parameters in their source order. System fields are
        /// skipped when HasSystemParameters is false. Extended parameters are filtered out here
        /// because BuildSimpleParameterInfo throws NotSupportedException for them.
        /// </summary>
        public static List<SimpleFieldInfo> BuildFieldsList( ParameterGroup parameterGroup, int schemaVersion )
        {
            if( parameterGroup is null )
                throw new ArgumentNullException( nameof( parameterGroup ) );

            var systemParameters             = parameterGroup.HasSystemParameters ? parameterGroup.SystemParameters : null;
            var nonExtendedUserParameterList = parameterGroup.Parameters.Where( parameter => !parameter.IsExtended );
            var fields                       = new List<SimpleFieldInfo>();

            if( systemParameters?.Count > 0 )
            {
                foreach ( var systemField in systemParameters )
                {
                    fields.Add( BuildSimpleSystemFieldInfo( systemField ) );
                }
            }

            if ( ( nonExtendedUserParameterList != null ) && nonExtendedUserParameterList.Any() )
            {
                foreach( var parameterInfo in nonExtendedUserParameterList )
                {
                    fields.Add( BuildSimpleParameterInfo( parameterInfo, schemaVersion ) );
                }
            }

            return fields;
        }

        /// <summary>
        /// Identity is always false for user parameters, and every field gets the caller's
        /// schemaVersion. Id needs the parameter's Key to be a PrimaryKey, otherwise the cast
        /// throws InvalidCastException.
        /// </summary>
        public static SimpleFieldInfo BuildSimpleParameterInfo( ParameterInfo parameterInfo, int schemaVersion )
        {
            if( parameterInfo is null )
                throw new ArgumentNullException( nameof( parameterInfo ) );

            if( parameterInfo.IsExtended )
                throw new NotSupportedException( $"Extended or aliased parameter '{parameterInfo.Caption}' not supported" );

            return new SimpleFieldInfo
            {
                FieldName     = parameterInfo.FieldName,
                Identity      = false,
                Length        = parameterInfo.Length,
                Nullable      = parameterInfo.Nullable,
                ParameterType = parameterInfo.ParameterType,
                Format        = parameterInfo.Format,
                SchemaVersion = schemaVersion,
                Id            = ( (PrimaryKey)parameterInfo.Key ).Id,
                Guid          = parameterInfo.Key.Guid.ToString(),
                Caption       = parameterInfo.Caption
            };
        }

        /// <summary>
        /// Starts from the Int, length 4 template and then rewrites type and length on the returned
        /// instance for the listed fields. FolderId becomes BigInt with length 8, ObjectTypeId
        /// becomes Guid with length 16, and FileName becomes NVarChar with length -1. Unlisted
        /// fields keep Int and 4. The rewrite runs on every call, so it always writes the same
        /// values.
        /// </summary>
        public static SimpleFieldInfo BuildSimpleSystemFieldInfo(SystemFields systemField)
        {
            var fieldInfo = _systemSimpleFields.GetOrAdd( systemField, () => BuildSimpleSystemFieldInfoTemplate( systemField ) );

            switch (systemField)
            {
                case SystemFields.ClassCategory:
                case SystemFields.FolderId:
                case SystemFields.ParentObjectId:
                case SystemFields.ChildObjectId:
                case SystemFields.ModifiedServer:
                    fieldInfo.ParameterType = ParameterTypeId.BigInt;
                    fieldInfo.Length = 8;
                    break;
                case SystemFields.ObjectTypeId:
                case SystemFields.FileType:
                case SystemFields.ObjectVersionFileId:
                    fieldInfo.ParameterType = ParameterTypeId.Guid;
                    fieldInfo.Length = 16;
                    break;
                case SystemFields.FileName:
                case SystemFields.ObjectFileDeleted:
                case SystemFields.FileSource:
                case SystemFields.Comment:
                    fieldInfo.ParameterType = ParameterTypeId.NVarChar;
                    fieldInfo.Length = -1;
                    break;
            }

            return fieldInfo;
        }

        /// <summary>
        /// Only ParentObjectId is changed, to UniqueIdentifier with length 0. Every other link
        /// field keeps the template's Int and length 4.
        /// </summary>
        public static SimpleFieldInfo BuildSimpleLinkSystemFieldInfo(LinkSystemFields systemField)
        {
            var result = _linkSsystemSimpleFields.GetOrAdd( systemField, () => BuildSimpleLinkSystemFieldInfoTemplate( systemField ) );

            if ( systemField == LinkSystemFields.ParentObjectId )
            {
                result.ParameterType = ParameterTypeId.UniqueIdentifier;
                result.Length = 0;
            }

            return result;
        }

        /// <summary>
        /// Both enum kinds use this template shape: Int type, length 4, name from EnumToString, and
        /// identity and nullability from the enum's extension methods.
        /// </summary>
        private static SimpleFieldInfo BuildSimpleSystemFieldInfoTemplate(SystemFields systemField)
        {
            return new SimpleFieldInfo
            {
                Identity      = systemField.IsIdentity(),
                Length        = 4,
                Nullable      = systemField.IsNullable(),
                ParameterType = ParameterTypeId.Int,
                FieldName     = systemField.EnumToString()
            };
        }

        private static SimpleFieldInfo BuildSimpleLinkSystemFieldInfoTemplate( LinkSystemFields systemField )
        {
            return new SimpleFieldInfo
            {
                Identity      = systemField.IsIdentity(),
                Length        = 4,
                Nullable      = systemField.IsNullable(),
                ParameterType = ParameterTypeId.Int,
                FieldName     = systemField.EnumToString()
            };
        }
    }
}
