/*
 * Holds one parameter description read from the first-version database as plain public fields,
 * including its legacy parameter mapping and the group it is shown in. ToString builds a label
 * from the caption and the group caption.
 */
using System;
using System.Data.Common;
using System.Windows.Forms;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.DataTypes;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Resources;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Tables;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.Database.MetaData;

namespace SelroLia.DOCs.Converter
{
    public class ParameterDocs11
    {
        public Int32 ParID;
        public Int32 pkey;
        public Int32 ParTableID;
        public Int32 ParType;
        public Guid ObjID;
        public String ParFieldName;
        public String Caption;
        public String DefaultValue;
        public String Define_ParType;
        public Int32 AllowEdit;
        public Int32 AllowNull;
        public Int32 AlwaysPresent;
        public Int32 VisiblePar;
        public Int32 IsLinked;
        public Int32 SerchingPar;
        public Int32 Define_ParLength;
        public String GroupCaption;
        public Int32 shownParID;
        public Legacy.LegacyParameters.LegacyParameter legacyParameter;
        public Guid shownGroupGuid;
        public String QueryFieldName;

        public override string ToString()
        {
            // Returns the caption alone when GroupCaption is null or empty, otherwise appends the
            // group in brackets: Caption "Name" with GroupCaption "Parts" gives "Name [Parts]".
            if (String.IsNullOrEmpty(GroupCaption))
                return Caption;
            else return String.Format("{0} [{1}]", Caption, GroupCaption);
        }
    }
}
