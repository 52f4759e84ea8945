/*
 * Drives setup actions that update reference records page by page. Run creates the two gateways,
 * calls the subclass's Initialize, and then enters a loop. Each pass loads a page from
 * TargetReferenceGateway using the subclass's settings, hands the records that pass
 * IsUpdateRequired to Update, and moves Offset forward. The loop ends on an empty page or a page
 * shorter than PageSize.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using System.Collections.Generic;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Eventing.Data;
using SelroLia.DOCs.Database.IndexedData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit;

namespace SelroLia.DOCs.ServerSetup.Actions.Update.Schemes
{
    public abstract class SetDefaultShapeObjectsBaseAction : SetupAction
    {
        protected ParameterGroupsGateway ParameterGroupsGateway;
        protected ClassesGateway ClassesGateway;

        protected abstract void Initialize();
        protected abstract DataLoadSettings CreateDataLoadSettings();
        protected abstract ReferenceGateway TargetReferenceGateway { get; }
        protected abstract void Update(IEnumerable<ReferenceDataObject> objects);
        protected abstract bool IsUpdateRequired(ReferenceDataObject obj);

        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
            ClassesGateway = new ClassesGateway(Database, DefaultSession);
            Initialize();
            UpdateReferenceObjects();
        }

        /// <summary>
        /// With PageSize 500 and 1200 records, pages of 500, 500 and 200 are read. The third page
        /// is shorter than 500, so the loop ends without a fourth query.
        /// </summary>
        private void UpdateReferenceObjects()
        {
            DataLoadSettings loadSettings = CreateDataLoadSettings();

            while (true)
            {
                ReferenceDataObjectCollection objects = TargetReferenceGateway.GetReferenceData(loadSettings, 0, 0, false);

                if (objects.IsEmpty())
                {
                    break;
                }

                // Where is lazy, so IsUpdateRequired runs only while Update enumerates the
                // sequence.
                Update(objects.Where(IsUpdateRequired));

                if (objects.Count < loadSettings.PageSize)
                {
                    break;
                }

                // Offset counts every record loaded, not only the updated ones, so records that
                // fail the filter are still passed over.
                loadSettings.Offset += objects.Count;
                ClearResources();
            }
        }

        /// <summary>
        /// Forces a full collection and waits for finalizers between pages to release memory held
        /// by the previous page.
        /// </summary>
        private static void ClearResources()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Returns 0 when no class has the GUID, or when the lookup raises ArgumentNullException.
        /// </summary>
        protected static int GetClassId(ReferenceClassesInfo classesInfo, Guid classGuid)
        {
            int classId = 0;

            try
            {
                ClassObject foundClass = classesInfo.Classes.Find(t => t.Key.Guid == classGuid);

                if (foundClass != null)
                {
                    classId = foundClass.Key.Id;
                }
            }
            catch (ArgumentNullException)
            {
                classId = 0;
            }

            return classId;
        }
    }
}
