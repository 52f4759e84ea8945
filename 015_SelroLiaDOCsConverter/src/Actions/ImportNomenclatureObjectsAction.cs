using System;
using System.Collections.Generic;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.Converter.Actions
{
    /// <summary>
    /// Imports the objects of an old reference (the documents, or another reference) that go into
    /// the nomenclature, after the objects of the reference's other destinations (its nomenclature
    /// correspondents). Their classes are checked against the nomenclature classes as the
    /// pre-import check does: an object of an old class the check pairs with a nomenclature class
    /// goes into that class; the classes it finds without one are the base's exclusion list (an
    /// object is dropped when its new class is the destination class of a listed class).
    /// </summary>
    class ImportNomenclatureObjectsAction : ImportRefrenceObjectsAction
    {
        private List<CheckNomenclatureObjectsAction.NomenclatueOldClass> _nomenclatureClasses;

        public ImportNomenclatureObjectsAction(DatabaseGateway sourceDatabase, int sourceRefrence, Guid sourceGroupGuid, string caption, ImportContext context, bool objectAccess, Guid destinationGroupGuid, int multiDestination) :
            base(sourceDatabase, sourceRefrence, sourceGroupGuid, caption, context, objectAccess, destinationGroupGuid, multiDestination)
        {
        }

        protected override void Run(DatabaseSession destinationDatabaseSession)
        {
            LegacyGroups legacyGroups = new LegacyGroups(destinationDatabaseSession);
            legacyGroups.Load();
            // The check compares the classes only outside its hierarchy mode.
            CheckNomenclatureObjectsAction check = new CheckNomenclatureObjectsAction(_context, _sourceDatabase, false);
            check.NomenclatureLegacyGroups = legacyGroups.FindNomenclatureCorrespondents(_sourceGroupGuid);
            excludeClasses = check.CheckNomenclatureClasses(destinationDatabaseSession, legacyGroups, out _nomenclatureClasses);

            base.Run(destinationDatabaseSession);
        }

        protected override int GetNewClassID(ReferenceClassesInfo classes, int OldClassId, LegacyGroups.LegacyGroup legacyGroup)
        {
            CheckNomenclatureObjectsAction.NomenclatueOldClass paired = _nomenclatureClasses.Find(nc => nc.OldClass.NodeTypeID == OldClassId);
            if (paired != null)
                return paired.NomenclatureClass.Key.Id;
            return base.GetNewClassID(classes, OldClassId, legacyGroup);
        }
    }
}
