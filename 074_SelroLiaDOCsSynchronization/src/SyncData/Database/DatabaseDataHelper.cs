/*
 * Static helpers for the database side of synchronization. They decide by file extension whether
 * row-level error processing applies, and they gather a reference plus every reference reachable
 * through its inner relations into a caller-owned set. They also filter lists of matched database
 * objects through a rule filter formula, read plain and stream parameter values by source or
 * receiver key, and map between ExternalPathValueType and DataTypes. ProcessReferences uses the
 * caller's HashSet both as its result and as its visited set. The two Convert methods are not
 * exact inverses, because several external types collapse into one data type.
 */
namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Model.Macros;
    using SelroLia.DOCs.References.ParameterSyncRules;
    using SelroLia.DOCs.SqlMapper.Databases;
    using SelroLia.DOCs.Synchronization.Database;
    using SelroLia.DOCs.Synchronization.SyncData.Engine;
    using SelroLia.DOCs.Synchronization.Macros;

    internal static class DatabaseDataHelper
    {
        /// <summary>
        /// Entries carry no leading dot and are compared ignoring case, so "SQLite" matches but
        /// ".db" does not.
        /// </summary>
        private static readonly string[] _notRowErrorProcessingExtensions = { "db", "sqlite" };

        public static bool IsRowErrorProcessing(string extension)
        {
            // A null extension gives false, the same as a listed one. For example, "sqlite" gives
            // false and "mdb" gives true.
            return extension != null && !_notRowErrorProcessingExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
        }

        public static void ProcessReferences(HashSet<SyncDataReferenceInfo> references, SyncDataReferenceInfo dataReferenceInfo)
        {
            // The set doubles as the visited marker. A reference reached a second time, through a
            // cycle or another path, ends the walk here.
            if (references.Contains(dataReferenceInfo))
            {
                return;
            }

            // The reference is added before its children are visited, so a relation leading back
            // to it returns at the check above instead of recursing forever.
            references.Add(dataReferenceInfo);
            List<SyncDataReferenceInfo> childDataReferenceInfos = new List<SyncDataReferenceInfo>();

            SyncDataSimpleHierarchyInfo simpleHierarchyInfo = dataReferenceInfo.DataHierarchyInfo as SyncDataSimpleHierarchyInfo;
            // Only a simple hierarchy directed ToSlave and built from relations contributes
            // children. These are the hierarchy's relations whose slave reference key equals this
            // reference's source key.
            if (simpleHierarchyInfo != null && simpleHierarchyInfo.Direction == SyncDataHierarchyDirection.ToSlave && simpleHierarchyInfo.IsHierarchyByRelations)
            {
                foreach (SyncDataRelationInfo dataRelationInfo in simpleHierarchyInfo.GetInternalDataRelations())
                {
                    if (Equals(dataRelationInfo.SlaveReferenceKey, dataReferenceInfo.SourceKey))
                    {
                        SyncDataReferenceInfo childDataReferenceInfo = dataRelationInfo.GetCachedSlaveDataReferenceInfo();
                        // A relation whose cached slave reference is null is skipped, so only
                        // references that are already resolved get followed.
                        if (childDataReferenceInfo != null)
                        {
                            childDataReferenceInfos.Add(childDataReferenceInfo);
                        }
                    }
                }
            }

            // The reference's own relations count only when IsInnerRelation accepts them.
            foreach (SyncDataRelationInfo dataRelationInfo in dataReferenceInfo.GetInternalDataRelations())
            {
                if (IsInnerRelation(dataReferenceInfo, dataRelationInfo))
                {
                    SyncDataReferenceInfo childDataReferenceInfo = dataRelationInfo.GetCachedSlaveDataReferenceInfo();
                    if (childDataReferenceInfo != null)
                    {
                        childDataReferenceInfos.Add(childDataReferenceInfo);
                    }
                }
            }

            // Children are collected in full before any recursion. The same child can appear twice
            // in the list, and the Contains check makes the second visit return at once.
            foreach (SyncDataReferenceInfo childDataReferenceInfo in childDataReferenceInfos)
            {
                ProcessReferences(references, childDataReferenceInfo);
            }
        }

        /// <summary>
        /// A relation with no slave reference key is never inner. Otherwise it is inner when that
        /// key equals the reference's source key, or is a VirtualKey, or when both MasterKey and
        /// SlaveKey are null or empty; &amp;&amp; binds tighter than ||.
        /// </summary>
        private static bool IsInnerRelation(SyncDataReferenceInfo dataReferenceInfo, SyncDataRelationInfo dataRelationInfo)
        {
            if (dataRelationInfo.SlaveReferenceKey == null)
            {
                return false;
            }

            return Equals(dataRelationInfo.SlaveReferenceKey, dataReferenceInfo.SourceKey)
                || dataRelationInfo.SlaveReferenceKey is VirtualKey
                || String.IsNullOrEmpty(dataRelationInfo.MasterKey) && String.IsNullOrEmpty(dataRelationInfo.SlaveKey);
        }

        /// <summary>
        /// Each inner list is replaced by a new list holding only the objects the filter accepts.
        /// The outer list keeps its count and order, and a list where nothing matches becomes
        /// empty.
        /// </summary>
        public static void ApplyMatchingDataFilter(SyncDataReferenceInfo dataReferenceInfo, List<List<DatabaseObject>> databaseObjects, ExternalReferenceRuleFilterFormulaMacro ruleFilter)
        {
            for (int i = 0; i < databaseObjects.Count; i++)
            {
                List<DatabaseObject> matchingObjects = databaseObjects[i];
                List<DatabaseObject> newMatchingObjects = new List<DatabaseObject>(matchingObjects.Count);

                foreach (DatabaseObject matchingObject in matchingObjects)
                {
                    if (IsMatch(dataReferenceInfo, matchingObject, ruleFilter))
                    {
                        newMatchingObjects.Add(matchingObject);
                    }
                }

                // A new list is assigned rather than removing items in place. The old inner list
                // object is left unfiltered for anyone still holding it.
                databaseObjects[i] = newMatchingObjects;
            }
        }

        private static bool IsMatch(SyncDataReferenceInfo dataReferenceInfo, DatabaseObject databaseObject, ExternalReferenceRuleFilterFormulaMacro ruleFilter)
        {
            ExternalReferenceRuleFilterMacroContext macroContext = new ExternalReferenceRuleFilterMacroContext(dataReferenceInfo, databaseObject);
            try
            {
                // A result that is null or not a bool makes the unboxing cast throw. The catch
                // handles that too, so the object is logged and treated as not matching.
                return (bool)ruleFilter.Calculate(macroContext);
            }
            catch (Exception e)
            {
                Log.Write(dataReferenceInfo, e, databaseObject.ToString());
                return false;
            }
        }

        public static bool TryGetValue(DatabaseObject databaseObject, SyncDataParameterInfo dataParameterInfo, bool isGetSource, out object value)
        {
            // isGetSource selects which key of the parameter is used as the path into the database
            // object.
            string path = isGetSource ? dataParameterInfo.SourceKey : dataParameterInfo.ReceiverKey;
            return databaseObject.TryGetValue(path, out value);
        }

        public static object GetValue(DatabaseObject databaseObject, SyncDataParameterInfo dataParameterInfo, bool isGetSource)
        {
            string path = isGetSource ? dataParameterInfo.SourceKey : dataParameterInfo.ReceiverKey;
            // Unlike TryGetValue, this reports no absence; what GetValue does for a missing path
            // rests with DatabaseObject.
            return databaseObject.GetValue(path);
        }

        public static SyncDataFileInfo GetStreamValue(DatabaseObject databaseObject, SyncDataParameterInfo dataParameterInfo, bool isGetSource, SyncDataBaseObject dataMaster)
        {
            // The fallback at the end runs only when the path has no value. A found value never
            // reaches it, even when this branch returns null.
            if (TryGetValue(databaseObject, dataParameterInfo, isGetSource, out object value))
            {
                // The identificator lookup passes the opposite of isGetSource. Its value on the
                // master becomes the file name.
                SyncDataParameterInfo identificatorParameter = dataParameterInfo.DataReferenceInfo.GetIdentificatorParameterForReceiver(!isGetSource);
                if (identificatorParameter == null || dataMaster == null)
                {
                    // When a value exists but there is no identificator parameter or master, the
                    // result is null instead of a file without a name.
                    return null;
                }

                SyncDataParameter availableDataParameter = dataMaster.GetAvailableDataParameter(identificatorParameter);
                // A missing parameter or a null value leaves the name null without throwing.
                string name = availableDataParameter?.Value?.ToString();

                if (value is byte[] array)
                {
                    // Raw bytes are wrapped in a MemoryStream over the same array, with no copy
                    // made here.
                    return new SyncDataFileInfo(new MemoryStream(array), name);
                }

                if (value is string text)
                {
                    return SyncDataFileInfo.FromContent(text, name);
                }

                // A found value that is neither byte[] nor string gives null.
                return null;
            }

            return DataLoaderHelper.GetFileParameterValue(dataParameterInfo, isGetSource, dataMaster);
        }

        /// <summary>
        /// Several external types share one target: Byte and Char become Byte; Double, Float32 and
        /// UInt64 become Double; UInt16 becomes Int16; UInt32 becomes Int32. Any value not listed
        /// throws NotSupportedException naming the value.
        /// </summary>
        public static DataTypes Convert(this ExternalPathValueType valueType)
        {
            switch (valueType)
            {
                case ExternalPathValueType.Bool:
                    return DataTypes.Boolean;

                case ExternalPathValueType.Byte:
                case ExternalPathValueType.Char:
                    return DataTypes.Byte;

                case ExternalPathValueType.DateTime:
                    return DataTypes.DateTime;

                case ExternalPathValueType.Decimal:
                    return DataTypes.Decimal;

                case ExternalPathValueType.Double:
                case ExternalPathValueType.Float32:
                case ExternalPathValueType.UInt64:
                    return DataTypes.Double;

                case ExternalPathValueType.Int16:
                case ExternalPathValueType.UInt16:
                    return DataTypes.Int16;

                case ExternalPathValueType.Int32:
                case ExternalPathValueType.UInt32:
                    return DataTypes.Int32;

                case ExternalPathValueType.Int64:
                    return DataTypes.Int64;

                case ExternalPathValueType.Text:
                    return DataTypes.String;

                case ExternalPathValueType.Guid:
                    return DataTypes.Guid;

                case ExternalPathValueType.Stream:
                    return DataTypes.Stream;

                case ExternalPathValueType.DataReference:
                    return DataTypes.Link;

                case ExternalPathValueType.Duration:
                    return DataTypes.TimeSpan;

                case ExternalPathValueType.Binary:
                    return DataTypes.Binary;

                case ExternalPathValueType.Xml:
                    return DataTypes.Xml;

                default:
                    throw new NotSupportedException($"{valueType.EnumToString()}");
            }
        }

        /// <summary>
        /// Each supported DataTypes maps back to a single external type, so a round trip loses
        /// detail. For example, Char becomes Byte and comes back as Byte, and UInt64 comes back as
        /// Double. Unlisted data types throw NotSupportedException.
        /// </summary>
        public static ExternalPathValueType Convert(this DataTypes type)
        {
            switch (type)
            {
                case DataTypes.Boolean:
                    return ExternalPathValueType.Bool;

                case DataTypes.Byte:
                    return ExternalPathValueType.Byte;

                case DataTypes.DateTime:
                    return ExternalPathValueType.DateTime;

                case DataTypes.Decimal:
                    return ExternalPathValueType.Decimal;

                case DataTypes.Double:
                    return ExternalPathValueType.Double;

                case DataTypes.Int16:
                    return ExternalPathValueType.Int16;

                case DataTypes.Int32:
                    return ExternalPathValueType.Int32;

                case DataTypes.Int64:
                    return ExternalPathValueType.Int64;

                case DataTypes.String:
                    return ExternalPathValueType.Text;

                case DataTypes.Guid:
                    return ExternalPathValueType.Guid;

                case DataTypes.Stream:
                    return ExternalPathValueType.Stream;

                case DataTypes.Link:
                    return ExternalPathValueType.DataReference;

                case DataTypes.TimeSpan:
                    return ExternalPathValueType.Duration;

                case DataTypes.Binary:
                    return ExternalPathValueType.Binary;

                case DataTypes.Xml:
                    return ExternalPathValueType.Xml;

                default:
                    throw new NotSupportedException($"{type.EnumToString()}");
            }
        }

        /// <summary>
        /// True only for a complex hierarchy whose receiver key equals the reference's own receiver
        /// key.
        /// </summary>
        public static bool IsSelfTable(SyncDataReferenceInfo dataReferenceInfo)
        {
            var complexHierarchyInfo = dataReferenceInfo.DataHierarchyInfo as SyncDataComplexHierarchyInfo;
            // Static Equals treats two null keys as equal, so a complex hierarchy with no receiver
            // key on either side counts as self table.
            return complexHierarchyInfo != null && Equals(dataReferenceInfo.ReceiverKey, complexHierarchyInfo.ReceiverKey);
        }
    }
}
