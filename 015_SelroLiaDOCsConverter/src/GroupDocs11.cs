/*
 * Holds the description of one group of a legacy database: its table, key fields, parameters,
 * classes and the parts of its SQL select. Groups form a tree through LinkedParPlacesInfo.
 * GetAllGroups and GetAllParameters walk that tree depth first, filtering linked groups by the
 * import mode on each group's ObjID. GetParameter searches the flattened parameter list, and
 * IsRealTable and IsLink classify numeric table types. The four select parts must be set, or
 * cleared with ClearSelect, before SelectQuery is read.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Converter.Legacy;

namespace SelroLia.DOCs.Converter
{
    public class GroupDocs11
    {
        #region Переменные

        public int ParTableID;
        public string TableName;
        public string Caption;
        public string KeyField;

        public string MasterField;
        public int MasterTableID;
        public int TableType;

        public string GuidFieldName = "";
        public LegacyGroups.LegacyGroup ObjID;

        /// <summary>
        /// Table types 33 through 38 are treated as links; every other value is not.
        /// </summary>
        public static bool IsLink(int Type)
        {
            switch (Type)
            {
                case 33:
                case 34:
                case 35:
                case 36:
                case 37:
                case 38:
                    return true;
            }
            return false;
        }

        public int hasManyGroups;
        public int hasParent;

        public List<GroupDocs11> LinkedParPlacesInfo;
        public List<ParameterDocs11> Parameters;
        public List<ClassDocs11> Classes;

        public string Select;
        public string SelectFrom;
        public string SelectWhere;
        public string SelectOrder;

        /// <summary>
        /// Sets all four select parts to empty strings. The constructor does not initialize them,
        /// and SelectQuery fails on a null part.
        /// </summary>
        public void ClearSelect()
        {
            Select = SelectFrom = SelectWhere = SelectOrder = String.Empty;
        }

        public string SelectQuery
        {
            get
            {
                // Joins the parts with a newline only where a part does not already end in one,
                // and adds no newline after SelectOrder. For example, "SELECT a", "FROM t\n", ""
                // and "" give "SELECT a\nFROM t\n\n".
                return
                    Select + (Select.EndsWith("\n") ? "" : "\n") +
                    SelectFrom + (SelectFrom.EndsWith("\n") ? "" : "\n") +
                    SelectWhere + (SelectWhere.EndsWith("\n") ? "" : "\n") +
                    SelectOrder;
            }
        }

        public int hasQueryParameter;
        public string CTEQuery;

        public int ObjectsCount;

        public string TypeField;
        public string GroupField;
        #endregion

        /// <summary>
        /// Returns this group first, then each linked group's subtree in order. A subtree is left
        /// out when its group's Import is skipAndHide, unless allGroups is true.
        /// </summary>
        public List<GroupDocs11> GetAllGroups(bool allGroups)
        {
            List<GroupDocs11> AllGroups = new List<GroupDocs11>();
            AllGroups.Add(this);
            foreach (GroupDocs11 Gr in LinkedParPlacesInfo)
            {
                if ( allGroups || Gr.ObjID.Import != SourceImport.skipAndHide )
                {
                    AllGroups.AddRange(Gr.GetAllGroups(allGroups));
                }
            }
            return AllGroups;
        }

        /// <summary>
        /// Collects this group's parameters, then those of linked groups in order. With allGroups
        /// false, it skips groups whose import mode SourceImport.Skip rejects and groups converted
        /// to a list.
        /// </summary>
        public List<ParameterDocs11> GetAllParameters(bool allGroups)
        {
            List<ParameterDocs11> AllParameters = new List<ParameterDocs11>();
            AllParameters.AddRange(Parameters);

            foreach (GroupDocs11 Gr in LinkedParPlacesInfo)
            {
                // A linked group with the same OldGuid as this one is never descended into, even
                // when allGroups is true.
                if (Gr.ObjID.OldGuid != this.ObjID.OldGuid)
                {
                    if (allGroups ||  (!SourceImport.Skip(Gr.ObjID.Import) && Gr.ObjID.Import != SourceImport.convertToList))
                    {
                        AllParameters.AddRange(Gr.GetAllParameters(allGroups));
                    }
                }
            }
            return AllParameters;
        }

        /// <summary>
        /// Rebuilds the full parameter list on each call. It returns the first parameter whose
        /// QueryFieldName matches exactly and case-sensitively, or null if none does.
        /// </summary>
        public ParameterDocs11 GetParameter(string queryFieldName, bool allGroups)
        {
            foreach (ParameterDocs11 Par in GetAllParameters(allGroups))
            {
                if (Par.QueryFieldName == queryFieldName)
                {
                    return Par;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true only for the first list of types, and only when the group is not the
        /// DocSignatures group. Every other type gives false.
        /// </summary>
        public bool IsRealTable()
        {
            bool result = false;
                        
            switch (TableType)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 21:
                case 31:
                case 32:
                case 110:
                case 120:
                    // ObjID must be set for these types, because its OldGuid is read here.
                    result = ObjID.OldGuid != OldDatabaseMetods.OldGroupsGuid.DocSignatures;
                    break;
                // These types are named explicitly, but they end with the same false result as any
                // unlisted type.
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 22:
                case 23:
                case 24:
                case 25:
                case 26:
                case 27:
                case 28:
                case 29:
                case 30:
                case 33:
                case 34:
                case 35:
                case 36:
                case 37:
                case 38:
                case 39:
                case 40:
                case 41:
                case 61:
                case 87:
                case 100:
                case 128:
                case 330:
                case 331:
                case 332:
                case 333:
                case 334:
                    break;
            }            
            return result;
        }

        /// <summary>
        /// The three lists start empty so that the tree walks and searches can iterate them without
        /// null checks.
        /// </summary>
        public GroupDocs11()
        {
            LinkedParPlacesInfo = new List<GroupDocs11>();
            Parameters = new List<ParameterDocs11>();
            Classes = new List<ClassDocs11>();
        }

        
    }
}
