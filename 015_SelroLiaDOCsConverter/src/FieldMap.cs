/*
 * Translates column names of the old database into target fields of a ReferenceDataObject. A
 * static constructor fills a case-insensitive dictionary that maps each old name to one of two
 * targets. A NewFieldInfo stores the value as a Parameter. A NewSystemFieldInfo writes it to a
 * built-in record property. Callers look up an old name with FindNewField or
 * FindOrDefaultNewField, then call SetFieldValue on the result to copy a value into a record.
 * Several old names may share one target: CreateUserID and Autor both feed AuthorId.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.Converter
{
    internal static class FieldMap
    {
        #region Class NewFieldInfo

        public class NewFieldInfo
        {
            public string Name { get; private set; }

            /// <summary>
            /// The name is lowercased so that comparisons such as IsNameField and the switch in
            /// SetDefaultParameterProperties can use lowercase literals. For example, "VERNUMBER"
            /// is stored as "vernumber".
            /// </summary>
            public NewFieldInfo(string name)
            {
                Name = name.ToLower();
            }

            public virtual SystemFields FieldType
            {
                get
                {
                    return SystemFields.Unknown;
                }
            }

            /// <summary>
            /// Plain fields are kept as a Parameter keyed by parameterID in the record's Parameters
            /// collection. The record's own properties are left unchanged.
            /// </summary>
            public virtual void SetFieldValue(ReferenceDataObject record, int parameterID, object value)
            {
                // A zero ID is refused, so every Parameter added here carries a nonzero ID.
                if (parameterID == 0)
                {
                    throw new ArgumentException("parameterID");
                }

                record.Parameters.Add(new Parameter(parameterID, value));
            }

            public bool IsNameField
            {
                get
                {
                    return Name == "name";
                }
            }
        }

        #endregion

        #region Class NewSystemFieldInfo

        /// <summary>
        /// Stands for a column that maps onto a built-in property of the record rather than onto a
        /// Parameter. Its Name comes from the enum member name, so SystemFields.Id becomes "id".
        /// </summary>
        public class NewSystemFieldInfo : NewFieldInfo
        {
            private SystemFields _field;

            public NewSystemFieldInfo(SystemFields field) : base(field.ToString()) 
            {
                _field = field;
            }

            public override SystemFields FieldType
            {
                get
                {
                    return _field;
                }
            }

            /// <summary>
            /// Ignores parameterID and writes straight to the record property chosen by _field. The
            /// value is unboxed with a direct cast, so it must be a boxed int, Guid or DateTime
            /// exactly as each case expects. Any other type, or null, makes the cast throw.
            /// </summary>
            public override void SetFieldValue(ReferenceDataObject record, int parameterID, object value)
            {
                switch (_field)
                {
                    // The record's key must be a PrimaryKey here, or the cast fails.
                    case SystemFields.Id:
                        ((PrimaryKey)record.Key).Id = (int)value; break;
	                case SystemFields.Version:
		                record.Version = (int)value; break;
                    case SystemFields.ViewId:
                        record.ClientViewId = (int)value; break;

                    case SystemFields.Unique:
                        record.Key.Guid = (Guid)value; break;
                    case SystemFields.AuthorId:
                        record.AuthorId = (int)value; break;
                    case SystemFields.CreationDate:
                        // Dates pass through Correct before they are stored.
                        record.CreationDate = ((DateTime)value).Correct(); break;
                    case SystemFields.EditorId:
                        record.EditorId = (int)value; break;
                    case SystemFields.EditDate:
                        record.EditDate = ((DateTime)value).Correct(); break;
                    case SystemFields.ClassId:
                        record.ClassId = (int)value; break;
                    case SystemFields.ParentId:
                        record.ParentId = (int)value; break;
                    case SystemFields.MasterId:
                        record.MasterId = (int)value; break;
                    case SystemFields.StageId:
                        record.StageId = (int)value; break;
                    case SystemFields.StageEditDate:
                        record.StageEditDate = ((DateTime)value).Correct(); break;
                    case SystemFields.Order:
                        record.Order = (int)value; break;

                    // Any SystemFields member without a case above throws, even if an old name in
                    // the map points to it.
                    default:
		                throw new NotImplementedException();
                }
            }
        }

        #endregion

        #region Map

        /// <summary>
        /// Returned by FindOrDefaultNewField for unknown names. It has an empty name and FieldType
        /// Unknown, so values routed through it end up as Parameters.
        /// </summary>
        private static NewFieldInfo _anyFieldInfo = new NewFieldInfo(String.Empty);        
        /// <summary>
        /// Shared Id mapping, exposed through ObjectIDFieldInfo, for callers that need to set a
        /// record's primary key without a name lookup.
        /// </summary>
        private static NewSystemFieldInfo _objectIDFieldInfo = new NewSystemFieldInfo(SystemFields.Id);

        /// <summary>
        /// Keys are stored lowercased. Lookups lowercase the query too, so "ParentID" and
        /// "parentid" find the same entry.
        /// </summary>
        private static Dictionary<string, NewFieldInfo> _map = new Dictionary<string, NewFieldInfo>(100);

        /// <summary>
        /// Returns null when the old name has no mapping, letting the caller tell unmapped columns
        /// apart.
        /// </summary>
        public static NewFieldInfo FindNewField(string oldFieldName)
        {
            NewFieldInfo info;
            if (_map.TryGetValue(oldFieldName.ToLower(), out info))
	        {
                return info;
	        }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike FindNewField, never returns null for a missing name. It falls back to the shared
        /// _anyFieldInfo instead.
        /// </summary>
        public static NewFieldInfo FindOrDefaultNewField(string oldFieldName)
        {
            NewFieldInfo info;
            if (_map.TryGetValue(oldFieldName.ToLower(), out info))
            {
                return info;
            }
            else
            {
                return _anyFieldInfo;
            }            
        }

        /// <summary>
        /// Applies preset caption, column name, type, length and flags to par only when the field's
        /// lowercased name is "vernumber". That name is reached from the old names VersionNumber
        /// and VERNUMBER. Any other field, or a null field, leaves par untouched.
        /// </summary>
        public static bool SetDefaultParameterProperties(NewFieldInfo newField, ParameterInfo par)
        {
            if (newField != null)
            {
                switch (newField.Name)
                {
                    case "vernumber":
                        // A null par is replaced by a new ParameterInfo so that the assignments
                        // below have an object to fill.
                        if (par == null)
                        {
                            par = new ParameterInfo();
                        }
                        par.Caption = "Название варианта";
                        par.FieldName = "VariationDescription";
                        par.ParameterType = ParameterTypeId.NVarChar;
                        par.Length = 255;
                        par.IsVisible = true;
                        par.Nullable = true;
                        par.IsIndexed = true;
                        return false;
                }                
            }

            return false;
        }

        public static NewSystemFieldInfo ObjectIDFieldInfo
        {
            get
            {
                return _objectIDFieldInfo;
            }
        }

        /// <summary>
        /// Static field initializers run before this body, so _map already exists when the first
        /// AddFieldInfo call adds to it. Dictionary.Add throws on a duplicate key. Two old names
        /// that differ only in case would therefore make type initialization fail.
        /// </summary>
        static FieldMap()
        {
            AddFieldInfo("ObjId", SystemFields.Unique);
            AddFieldInfo("Name", "Name");
            AddFieldInfo("FileName", "FileName");
            AddFieldInfo("FileServerName", "FileServerName");
            AddFieldInfo("FullName", "FullName");
            AddFieldInfo("HostName", "HostName");
            AddFieldInfo("Mname", "Mname");
            AddFieldInfo("OptionName", "OptionName");
            AddFieldInfo("ParName", "ParName");
            AddFieldInfo("ProfileName", "ProfileName");
            AddFieldInfo("IsAbstract", "s_Abstract");
            AddFieldInfo("AccessPresent", "s_Access");
            AddFieldInfo("CheckActivity", "s_Active");
            AddFieldInfo("s_ActualVersionID", "s_ActualVersionID");
            AddFieldInfo("Autor", SystemFields.AuthorId);
            AddFieldInfo("CreateDate", SystemFields.CreationDate);
            AddFieldInfo("CreateUserID", SystemFields.AuthorId);
            AddFieldInfo("LastChangeDate", SystemFields.EditDate);
            AddFieldInfo("WhoEditLast", SystemFields.EditorId);
            AddFieldInfo("ModifyDate", SystemFields.EditDate);
            AddFieldInfo("ModifyUserID", SystemFields.EditorId);
            AddFieldInfo("Category", "s_CategoryID");
            AddFieldInfo("ChildExists", "s_ChildrenExist");
            AddFieldInfo("NodeType", SystemFields.ClassId);
            AddFieldInfo("ObjectClass", SystemFields.ClassId);
            AddFieldInfo("InUSe", SystemFields.ViewId);
            AddFieldInfo("Close_StatusDate", "s_ClosingDate");
            AddFieldInfo("RecordColor", "s_Color");
            AddFieldInfo("s_ConnectedGroupID", "s_ConnectedGroupID");
            AddFieldInfo("s_ConnectedObjectID", "s_ConnectedObjectID");
            AddFieldInfo("Putoff_StatusDate", "s_DelayDate");
            AddFieldInfo("Deleted", "s_Deleted");
            AddFieldInfo("SUPPORT_DISPATCH", "s_DispatchAddress");
            AddFieldInfo("OwnerID", "s_ExecutorID");
            AddFieldInfo("FirstUse", SystemFields.CheckOutDate);
            AddFieldInfo("RecordFlag", "s_FlagType");
            AddFieldInfo("rowguid", SystemFields.Unique);
            AddFieldInfo("VersionType", "s_HistoryType");
            AddFieldInfo("s_InheritIcon", "s_InheritIcon");
            AddFieldInfo("LinkType", "s_LinkType");
            AddFieldInfo("MasterID", SystemFields.MasterId);
            AddFieldInfo("s_ObjectType", "s_ObjectType");
            AddFieldInfo("ParentID", SystemFields.ParentId);
            AddFieldInfo("IsSealed", "s_Sealed");
            AddFieldInfo("SlaveID", "s_SlaveID");
            AddFieldInfo("StatusComment", "s_StatusComment");
            AddFieldInfo("CheckStatus", "s_StatusID");
            AddFieldInfo("s_SystemObject", "s_SystemObject");
            AddFieldInfo("OwnerDate", "s_VerificationDate");
            AddFieldInfo("VersionNumber", "VERNUMBER");
            AddFieldInfo("VERNUMBER", "VERNUMBER");
            AddFieldInfo("ViewID", "s_ViewID");
            AddFieldInfo("SlaveGroup", "SlaveGroup");
            AddFieldInfo("StatusCaption", "StatusCaption");
            AddFieldInfo("typename", "typename");
            AddFieldInfo("UserFullName", "UserFullName");
            AddFieldInfo("StageID", SystemFields.StageId);
            AddFieldInfo("StageEditDate", SystemFields.StageEditDate);
            AddFieldInfo("ObjectStageID", SystemFields.StageId);
            AddFieldInfo("s_Order", SystemFields.Order);           
        }

        /// <summary>
        /// Maps an old column onto a custom field whose value is stored as a Parameter.
        /// </summary>
        private static void AddFieldInfo(string oldName, string newName)
        {
            _map.Add(oldName.ToLower(), new NewFieldInfo(newName));
        }

        /// <summary>
        /// Maps an old column onto a built-in record property handled by NewSystemFieldInfo.
        /// </summary>
        private static void AddFieldInfo(string oldName, SystemFields field)
        {
            _map.Add(oldName.ToLower(), new NewSystemFieldInfo(field));
        }

        #endregion
    }
}
