/*
 * Registers the DocTypes legacy group with SourceImport.skipAndHide, along with two parameters in
 * the same mode and one class. The group is inserted first so its PK can be given to the parameter
 * rows, which are written only when legacyParameters.Created is true. The class row additionally
 * needs legacyClasses.Created.
 */
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Objects;
using SelroLia.DOCs.Converter.OldDatabaseMetods;


namespace SelroLia.DOCs.Converter.Legacy
{
    class DocTypes : LegacyGroups
    {
        #region Конструкторы

        public DocTypes(DatabaseGateway database) : base(database) { }
        public DocTypes(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }

        #endregion

        #region Методы
        public override void CreateDefaults()
        {
            // This is the only group in the document created with skipAndHide. The two parameters
            // below use the same mode, but the class row uses SourceImport.auto.
            LegacyGroup group = Insert(new LegacyGroup(OldGroupsGuid.DocTypes, OldGroupsGuid.DocTypes, OldGroupsGuid.DocTypes, 0, SourceImport.skipAndHide));
            if (legacyParameters.Created)
            {
                #region 15 DocTypesParameters

                legacyParameters.Insert(OldGroupsGuid.DocTypes, new Guid("B75ADBAA-54B5-4990-81AB-5050E4FEC99B"), new Guid("B75ADBAA-54B5-4990-81AB-5050E4FEC99B"), OldGroupsGuid.DocTypes, group.PK, SourceImport.skipAndHide, 0, 0);
                
                legacyParameters.Insert(OldGroupsGuid.DocTypes, new Guid("FEF6A3E9-A800-4783-ABF4-1D8B6DA4F65C"), new Guid("FEF6A3E9-A800-4783-ABF4-1D8B6DA4F65C"), OldGroupsGuid.DocTypes, group.PK, SourceImport.skipAndHide, 0, 0);

                if (legacyClasses.Created)
                {
                    legacyClasses.Insert(OldGroupsGuid.DocTypes, OldGroupsGuid.DocTypes, new Guid("6AC327DE-847C-4235-855C-C0C2533F6527"), OldGroupsGuid.DocTypes, SourceImport.auto, 0);
                }

                #endregion
            }
        }
        #endregion
    }
}
