using System;
using DdxTablesInfoReader.Commons.Extensions;
using SelroLia.DOCs.Data;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DbObfuscatorCore.Extensions;
using SelroLia.DOCs.DbObfuscatorCore.Properties;

namespace SelroLia.DOCs.DbObfuscatorCore.Classes
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DbObfuscatorCore.Properties.Resources;

    internal class ReferenceInfo
    {
        #region Constructors
        public ReferenceInfo(DatabaseGateway database, ParameterGroup parameterGroup, DdoSettings setting)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);

            // The table as the copy holds it; a null result means the table is missing from the copy.
            TableInfo = DatabaseTablesToolkit.ReadTableInfo(database, parameterGroup.TableName);

            if (TableInfo is null)
                throw new InvalidOperationException(Resources.TableInfoNotFound + " '" + parameterGroup.TableName + "'");

            // The field flagged Identity becomes the identity column; a table without one is
            // rejected below, so every constructed instance has a non-null IdentityField and
            // IdentityFieldName.
            IdentityField = TableInfo.Fields.Find(delegate(FieldInfo field) { return field.Identity; });

            if (IdentityField is null)
                throw new InvalidOperationException(Resources.PrimaryKeyFieldNotFound + " '" + parameterGroup.TableName + "'");

            Key = parameterGroup.Key;
            TableName = parameterGroup.TableName;
            Caption = parameterGroup.Caption;
            IdentityFieldName = IdentityField.Name;
            Parameters = new ParameterInfoCollection(parameterGroup.Parameters.FindAll(delegate(ParameterInfo parameter) { return parameter.CanObfuscate(setting); }));
        }
        #endregion

        #region Properties
        public GuidKey Key { get; }

        public String TableName { get; }

        public String Caption { get; }

        public FieldInfo IdentityField { get; }

        public String IdentityFieldName { get; }

        public ParameterInfoCollection Parameters { get; }

        public TableInfo TableInfo { get; }
        /// <summary>
        /// This is the only settable property. GetReferences assigns it after construction from
        /// settings.TruncateReferences, so it stays false until then.
        /// </summary>
        public Boolean TruncateOnly { get; set; }
        #endregion


        #region Implements
        public override String ToString()
        {
            // Key must be a PrimaryKey or the cast throws. For example, Id 15 and Caption
            // Contracts give: 15 'Contracts'.
            return $"{((PrimaryKey)Key).Id} '{Caption}'";
        }

        public override Int32 GetHashCode()
        {
            return Key.GetHashCode();
        }

        public override Boolean Equals(Object obj)
        {
            // Any other object, and null, falls back to object reference equality, so the result
            // is false unless it is this same instance.
            if (obj is ReferenceInfo referenceInfo == false)
                return base.Equals(obj);

            // Table name, caption and parameters are ignored here, which keeps Equals consistent
            // with GetHashCode.
            return Key.Equals(referenceInfo.Key);
        }
        #endregion
    }
}
