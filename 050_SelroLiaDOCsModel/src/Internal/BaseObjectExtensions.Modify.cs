/*
 * Checks whether a reference object still exists and refreshes it from server data, either a data
 * object or one row of an objects table. CheckExistence and its async twin return false at once
 * for a deleted object or one checked out for delete. They return true without a server call for a
 * non-actual version or when checkOnServer is false, and otherwise ask the server. Each update
 * applies object info and stage first, then enlarges the parameter collection, writes the received
 * parameters, updates one-to-one parameters and resets system fields. The row path resets system
 * fields before writing parameters and also resets links.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

// ReSharper disable once CheckNamespace

namespace SelroLia.DOCs.Model.Internal
{
    internal static class BaseObjectModifyExtensions
    {
        public static bool CheckExistence(this BaseObject baseObject, bool checkOnServer = true)
        {
            if (baseObject.IsDeleted || baseObject.SuperObject.LockState == ReferenceObjectLockState.CheckedOutForDelete)
                return false;

            if (!baseObject.ObjectInfo.IsActualVersion || !checkOnServer)
                return true;

            return baseObject.CheckExists();
        }

        public static async ValueTask<bool> CheckExistenceAsync(this BaseObject baseObject, bool checkOnServer = true, CancellationToken token = default)
        {
            if (baseObject.IsDeleted || baseObject.SuperObject.LockState == ReferenceObjectLockState.CheckedOutForDelete)
            {
                return false;
            }

            if (!baseObject.ObjectInfo.IsActualVersion || !checkOnServer)
            {
                return true;
            }

            return await baseObject.CheckExistsAsync(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Child flags are recomputed only on request, after Update and CheckStage have applied the
        /// new data.
        /// </summary>
        static void UpdateObjectInfo(this BaseObject baseObject, ReferenceDataObject dataObject, bool updateChildren)
        {
            baseObject.Update(dataObject, updateChildren);

            baseObject.SuperObject.CheckStage();

            if (updateChildren)
                UpdateHasChildren(baseObject);
        }

        /// <summary>
        /// Never clears a true HasChildren and does nothing while children are not loaded.
        /// Otherwise it sets HasChildren from the loaded count. When the group supports classes, it
        /// calls Load on the children and sets HasSubfolders from whether any child's class can
        /// contain children.
        /// </summary>
        static void UpdateHasChildren(this BaseObject baseObject)
        {
            var children = baseObject.SuperObject.GetChildrenInternal();

            if (children == null || children.State == LoadState.NotLoaded || baseObject.ObjectInfo.HasChildren == true)
                return;

            baseObject.ObjectInfo.HasChildren = children.CountLoaded > 0;

            if (baseObject.ObjectInfo.HasChildren != true)
            {
                baseObject.ObjectInfo.HasSubfolders = false;
            }
            else if (baseObject.Reference.ParameterGroup.SupportsClasses)
            {
                children.Load();
                baseObject.ObjectInfo.HasSubfolders = children.Any(ro => ro.Class.CanContainChildren);
            }
        }

        public static void UpdateFromReferenceDataObject(this BaseObject baseObject, ReferenceDataObject dataObject, LoadSettings loadSettings, bool skipEmptyBinary, bool updateChildren)
        {
            if (dataObject == null)
                return;

            baseObject.UpdateObjectInfo(dataObject, updateChildren);

            ReferenceObjectParameters parameters = (ReferenceObjectParameters)baseObject.SuperObject.ParameterValues;

            // Read before the collection is enlarged. On this first fill, the second predicate
            // given to UpdateOneToOneParameters is false for every parameter.
            var initialUpdate = parameters.Container == null;
            parameters.EnlargeParametersCollectionBeforeUpdate();
            parameters.UpdateParameters(dataObject.Parameters);
            parameters.UpdateOneToOneParameters(loadSettings.Contains, pi => !initialUpdate && !loadSettings.Contains(pi), dataObject.CreationDate, skipEmptyBinary);

            // Нужно сбросить системные поля, которые уже могли быть подгружены вместе с параметрами
            baseObject.SuperObject.ResetSystemFields();

            // To-one links are updated only when the load settings request relations.
            if (loadSettings.Relations.Count > 0)
            {
                baseObject.SuperObject.Links.UpdateToOneLinks(dataObject, loadSettings);
            }
        }

        public static void UpdateFromReferenceDataObject(this BaseObject baseObject, ReferenceDataObject dataObject, bool skipEmptyBinary, bool updateChildren, bool refreshParameters)
        {
            if (dataObject == null)
                return;

            baseObject.UpdateObjectInfo(dataObject, updateChildren);

            ReferenceObjectParameters parameters = (ReferenceObjectParameters)baseObject.SuperObject.ParameterValues;

            // With refreshParameters set, the predicate picks parameters absent from
            // dataObject.Parameters. If that list is null, Any yields null, which is not false, so
            // nothing is picked. Without refreshParameters, NegativePredicate picks none.
            Func<ParameterInfo, bool> containsPredicate = refreshParameters ? pi => dataObject.Parameters?.Any(p => p.ParameterId == pi.Id) == false : NegativePredicate;

            parameters.EnlargeParametersCollectionBeforeUpdate();
            parameters.UpdateParameters(dataObject.Parameters);
            parameters.UpdateOneToOneParameters(NegativePredicate, containsPredicate, dataObject.CreationDate, skipEmptyBinary);

            // Нужно сбросить системные поля, которые уже могли быть подгружены вместе с параметрами
            baseObject.SuperObject.ResetSystemFields();
        }

        /// <summary>
        /// Matches no parameter; the assertion runs only in debug builds.
        /// </summary>
        static bool NegativePredicate(ParameterInfo parameter)
        {
            System.Diagnostics.Debug.Assert(parameter != null, nameof(parameter) + " != null");
            return false;
        }

        /// <summary>
        /// readAction.Update reports whether this is the object's first fill, which keeps the
        /// second predicate false for every parameter. Only columns present in the table are
        /// written, and the first predicate selects exactly those ids.
        /// </summary>
        public static void UpdateFromObjectRowData(this BaseObject baseObject, ObjectsMapping table, int row, ObjectReadAction readAction, bool skipBinaryData)
        {
            bool initialUpdate = readAction.Update(baseObject, table, row);

            baseObject.SuperObject.CheckStage();

            UpdateHasChildren(baseObject);

            // Нужно сбросить системные поля, которые уже могли быть подгружены вместе с параметрами
            baseObject.SuperObject.ResetSystemFields();

            ReferenceObjectParameters parameters = (ReferenceObjectParameters)baseObject.SuperObject.ParameterValues;

            parameters.EnlargeParametersCollectionBeforeUpdate();

            foreach (var c in table.Parameters)
            {
                parameters.UpdateParameter(c.Key, c.Value, row);
            }

            parameters.UpdateOneToOneParameters(pi => table.Parameters.ContainsKey(pi.Id), pi => !initialUpdate && !table.Parameters.ContainsKey(pi.Id), baseObject.ObjectInfo.CreationDate, skipBinaryData);

            // Links are reset after every row update, once the row's parameters are in place.
            baseObject.SuperObject.ResetLinks();
        }
    }
}
