/*
 * Resolves planning-category objects from the planning-categories reference on a server
 * connection. Every public lookup goes through GetPlanningCategoriesReference. That method checks
 * the catalog entry, then either takes the reference from a caller-supplied ReferencesStorage or
 * builds a new one. GetPlanCategory, GetActualCategory and GetSystemCategory all narrow down to
 * GetCategory with one of two fixed GUIDs.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;
using System.Linq;
using SelroLia.DOCs.Model.References.DateDependencies;
using SelroLia.DOCs.References.PlanningTasks;

namespace SelroLia.DOCs.References.PlanningCategories
{
    public class PlanningCategoriesHelper
    {
        public static PlanningCategory GetPlanCategory(ServerConnection connection, ReferencesStorage storage = null)
        {
            return GetSystemCategory(false, connection, storage);
        }

        public static PlanningCategory GetActualCategory(ServerConnection connection, ReferencesStorage storage = null)
        {
            return GetSystemCategory(true, connection, storage);
        }

        /// <summary>
        /// When isActual is true, ActualCategoryGuid is used; when it is false, PlanCategoryGuid is
        /// used. Other system categories have to be fetched through GetCategory directly.
        /// </summary>
        public static PlanningCategory GetSystemCategory(bool isActual, ServerConnection connection, ReferencesStorage storage = null)
        {
            return GetCategory(isActual ? PlanningCategoriesReference.ActualCategoryGuid : PlanningCategoriesReference.PlanCategoryGuid, connection, storage);
        }

        public static PlanningCategory GetCategory(Guid categoryGuid, ServerConnection connection, ReferencesStorage storage = null)
        {
            Reference category = GetPlanningCategoriesReference(connection, storage);

            // Find may return null or an object of another type. Both cases throw an
            // InvalidOperationException that names the GUID and the reference, so callers never
            // receive null.
            return (category.Find(categoryGuid) as PlanningCategory) ?? throw new InvalidOperationException(String.Format(Texts.ObjectNotFoundFormat, categoryGuid.ToString(), category));
        }

        public static PlanningCategory[] LoadPlanningCategories(ServerConnection connection, ReferencesStorage storage)
        {
            Reference category = GetPlanningCategoriesReference(connection, storage);

            // The objects are loaded only when the list is not already loaded, so a reference
            // reused from storage is not reloaded on each call.
            if (category.Objects.State != Model.References.LoadState.Loaded)
            {
                category.Objects.Load();
            }

            return category.Objects.OfType<PlanningCategory>().ToArray();
        }

        private static Reference GetPlanningCategoriesReference(ServerConnection connection, ReferencesStorage storage)
        {
            var referenceId = PlanningCategoriesReference.ReferenceId;
            var referenceInfo = connection.ReferenceCatalog.Find(referenceId);

            // A missing catalog entry, or one whose activity status is not Normal, throws instead
            // of returning a reference.
            if (referenceInfo == null)
            {
                throw new InvalidOperationException(string.Format(Messages.ReferenceNotFoundException, referenceId));
            }

            if (referenceInfo.ActivityStatus != Model.Structure.GroupActivityStatus.Normal)
            {
                throw new InvalidOperationException(string.Format(Messages.OpenInnactiveReferenceError, referenceInfo));
            }

            // When storage is given, the instance it holds is reused; without storage, each call
            // builds a separate reference object.
            return (storage != null) ? storage.Get(referenceInfo, true) : referenceInfo.CreateReference();
        }
    }
}
