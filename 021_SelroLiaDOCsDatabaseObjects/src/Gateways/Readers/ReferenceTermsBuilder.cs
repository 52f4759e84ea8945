/*
 * Builds WHERE-clause fragments for reference-object queries by appending terms and nested blocks
 * to a TermBlock that the caller supplies. The desktop entry points resolve the master group
 * through a ParameterGroupsGateway and then call one core overload, which combines version
 * visibility for a client view with deleted-state filtering. Owner, hierarchy and state filters
 * are added the same way. The class holds no state, and each method changes only the block it is
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.TermsBuilders.ApplicabilityTermsBuilder;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    internal static class ReferenceTermsBuilder
    {
        /// <summary>
        /// Takes desktop and recycle-bin support from the master group of the given group, not from
        /// the group itself, and uses the reader's client view and load settings.
        /// </summary>
        public static void AddDesktopTerms(BaseReferenceDataReader reader, ParameterGroup group, string groupAlias, TermBlock where, bool linked = false,
            bool alwaysCheckLoadDeleted = false, bool ignoreDeletedState = false)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            ArgumentsValidator.ThrowIfParameterGroupsGatewayIsNull(reader.GroupsGateway);

            var mainGroup = reader.GroupsGateway.GetMasterGroup(group);

            AddDesktopTerms(groupAlias, where, mainGroup.SupportsDesktop, mainGroup.SupportsRecycleBin, reader.ClientViewId,
                reader.Settings, linked, alwaysCheckLoadDeleted, ignoreDeletedState);
        }

        /// <summary>
        /// Same flow as the reader overload, but the gateway, client view and settings are passed
        /// in directly, and mainGroup is still mapped to its master group.
        /// </summary>
        internal static void AddDesktopTerms(ParameterGroupsGateway groupsGateway, ParameterGroup mainGroup, string tableAlias, TermBlock where,
            int clientViewId, ReferenceLoadSettings settings, bool linked = false, bool alwaysCheckLoadDeleted = false, bool ignoreDeletedState = false)
        {
            ArgumentsValidator.ThrowIfParameterGroupsGatewayIsNull(groupsGateway);

            var supportsDesktop = groupsGateway.GetMasterGroup(mainGroup);

            AddDesktopTerms(tableAlias, where, supportsDesktop.SupportsDesktop, supportsDesktop.SupportsRecycleBin, clientViewId, settings, linked,
                alwaysCheckLoadDeleted, ignoreDeletedState);
        }

        internal static void AddDesktopTerms(string tableAlias, TermBlock where, bool supportsDesktop, bool supportsRecycleBin, int clientViewId,
            ReferenceLoadSettings settings = null, bool linked = false, bool alwaysCheckLoadDeleted = false, bool ignoreDeletedState = false)
        {
            ArgumentsValidator.ThrowIfTermBlockIsNull(where);

            // The load-deleted setting is used only when the group supports the desktop or the
            // recycle bin and settings are present; otherwise NotLoad applies, which adds
            // IsDeleted = 0.
            DeletedLoadSettings deletedLS = ((supportsDesktop | supportsRecycleBin) && settings != null) ? settings.LoadDeleted : DeletedLoadSettings.NotLoad;

            if (supportsDesktop && clientViewId > 0)
            {
                // When only deleted records are requested, the branch for this view's non-actual
                // versions is left out, unless alwaysCheckLoadDeleted keeps it.
                bool checkNotActual = deletedLS != DeletedLoadSettings.DeletedOnly || alwaysCheckLoadDeleted;
                var termBlock = AddActualVersionTerms(tableAlias, where, clientViewId, checkNotActual);
                // Deleted terms go into the returned And block, so they narrow only the branch of
                // actual versions from other client views.
                AddDeletedTerms(tableAlias, termBlock, alwaysCheckLoadDeleted, ignoreDeletedState, deletedLS);
            }
            else
            {
                where.AddTerm(tableAlias, SystemFields.IsActualVersion, OperationType.Equal, 1);
                // Without desktop support or a positive client view, only actual versions are
                // read, and the deleted filter applies to the whole block.
                AddDeletedTerms(tableAlias, where, alwaysCheckLoadDeleted, ignoreDeletedState, deletedLS);
            }
        }

        /// <summary>
        /// ignoreDeletedState suppresses the deleted filter, and alwaysCheckLoadDeleted overrides
        /// the requested setting with NotLoad.
        /// </summary>
        private static void AddDeletedTerms(string tableAlias, TermBlock where, bool alwaysCheckLoadDeleted, bool ignoreDeletedState, DeletedLoadSettings loadDeleted)
        {
            if (ignoreDeletedState)
                return;

            if (alwaysCheckLoadDeleted)
                AddDeletedTerms(DeletedLoadSettings.NotLoad, where, tableAlias);
            else
                AddDeletedTerms(loadDeleted, where, tableAlias);
        }

        internal static void AddOwnerTerms(ParameterGroup mainGroup, string tableAlias, TermBlock where, ReferenceLoadSettings settings)
        {
            ArgumentsValidator.ThrowIfParameterGroupIsNull(mainGroup);

            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            // No filter is added without a private-folder prototype or with a negative owner id,
            // and where is checked only after this return.
            if (mainGroup.PrivateFolderPrototypeId <= 0 || settings.PrivateFolderOwnerId < 0)
                return;

            ArgumentsValidator.ThrowIfTermBlockIsNull(where);

            // Owner 0 keeps only OwnerID = 0; owner 42, for example, keeps OwnerID 0 or 42.
            if (settings.PrivateFolderOwnerId == 0)
                where.AddTerm(tableAlias, SystemFields.OwnerID, OperationType.Equal, 0);
            else
                where.AddOneOfTerm(tableAlias, SystemFields.OwnerID, new List<int> { 0, settings.PrivateFolderOwnerId });
        }

        /// <summary>
        /// mainGroup and loadSettings must not be null, because both are read directly. Terms are
        /// added in this order: desktop, nomenclature product structure, then applicability.
        /// </summary>
        internal static void AddHierarchyTerms(ParameterGroupsGateway groupsGateway, ParameterGroup mainGroup, TermBlock terms, ReferenceLoadSettings loadSettings,
                                               int clientViewId, string tableAlias, bool ignoreDeletedState = false)
        {
            if (mainGroup.SupportsDesktop)
                AddHierarchyDesktopTerms(terms, loadSettings, clientViewId, tableAlias, ignoreDeletedState);

            if (mainGroup.Key.Guid == SystemParameterGroups.Nomenclature)
            {
                if (loadSettings.ProductStructureId > 0)
                {
                    var excludedNomenclature = SelectQueryBuilder.Create(SystemTables.ProductsStructuresExclusions, groupsGateway.Database);
                    excludedNomenclature.AddField(Fields.ProductsStructuresExclusions.ExclusionGuid);
                    excludedNomenclature.Where.AddTerm(Fields.ProductsStructuresExclusions.ProductStructureID, OperationType.Equal, loadSettings.ProductStructureId);

                    // Produces ProductStructureGuid = id OR (ProductStructureGuid = 0 AND, when
                    // deleted records are not loaded, Guid not in that structure's exclusion
                    // subquery).
                    var termBlock = terms.AddBlock(LogicalOperatorType.Or, "", "");
                    termBlock.AddTerm(tableAlias, SystemFields.ProductStructureGuid, OperationType.Equal, loadSettings.ProductStructureId);

                    var blockNodeInclude = termBlock.AddBlock(LogicalOperatorType.And, "", "");
                    blockNodeInclude.AddTerm(tableAlias, SystemFields.ProductStructureGuid, OperationType.Equal, 0);
                    if (loadSettings.LoadDeleted == DeletedLoadSettings.NotLoad)
                        blockNodeInclude.AddOneOfTerm(tableAlias, SystemFields.Guid, excludedNomenclature).Not = true;
                }
                else
                {
                    // Without a product structure, only records with ProductStructureGuid = 0
                    // remain.
                    terms.AddTerm(tableAlias, SystemFields.ProductStructureGuid, OperationType.Equal, 0);
                }
            }

            //Фильтрация по принадлежности объектов
            ApplicabilityTermsBuilder.AddApplicabilityTerms(tableAlias, groupsGateway, mainGroup, terms, loadSettings, ApplicabilityGroupType.Hierarchy);
        }

        /// <summary>
        /// Client view 0 gives only IsActualVersion = 1 with no deleted filter. Any other value,
        /// including a negative one, adds the deleted filter and then the full two-branch version
        /// block.
        /// </summary>
        internal static void AddHierarchyDesktopTerms(TermBlock terms, ReferenceLoadSettings loadSettings, int clientViewId, string tableAlias, bool ignoreDeletedState = false)
        {
            if (clientViewId == 0)
            {
                terms.AddTerm(tableAlias, SystemFields.IsActualVersion, OperationType.Equal, 1);
            }
            else
            {
                if (!ignoreDeletedState)
                    AddDeletedTerms(loadSettings.LoadDeleted, terms, tableAlias);

                AddActualVersionTerms(tableAlias, terms, clientViewId);
            }
        }

        /// <summary>
        /// Any setting other than NotLoad or DeletedOnly adds no term, so deleted and non-deleted
        /// records both pass.
        /// </summary>
        private static void AddDeletedTerms(DeletedLoadSettings deletedLoadSetting, TermBlock where, string alias)
        {
            switch (deletedLoadSetting)
            {
                case DeletedLoadSettings.NotLoad:
                    where.AddTerm(alias, SystemFields.IsDeleted, OperationType.Equal, 0);
                    break;
                case DeletedLoadSettings.DeletedOnly:
                    where.AddTerm(alias, SystemFields.IsDeleted, OperationType.Equal, 1);
                    break;
            }
        }

        internal static void AddStateTerms(string tableAlias, TermBlock where, ReferenceLoadSettings settings, bool linked, bool ignoreDesktopTerms)
        {
            if (settings != null && !settings.States.IsNullOrEmpty())
            {
                if (ignoreDesktopTerms)
                {
                    // When desktop terms are ignored, the fixed pair 2,3 or 0,1 is chosen only by
                    // whether Prototype is among the requested states.
                    if (settings.States.Contains(ReferenceDataObject.States.Prototype))
                        where.AddOneOfTerm(tableAlias, SystemFields.State, new List<int> { 2, 3 });
                    else
                        where.AddOneOfTerm(tableAlias, SystemFields.State, new List<int> { 0, 1 });
                }
                else
                {
                    if (settings.States.Count == 1)
                    {
                        // For linked reads, a single Prototype request widens to NormalStates.
                        // Otherwise one state becomes an equality and several become a one-of
                        // term.
                        if (linked && settings.States[0] == ReferenceDataObject.States.Prototype)
                            where.AddOneOfTerm(tableAlias, SystemFields.State, ReferenceDataObject.NormalStates);
                        else
                            where.AddTerm(tableAlias, SystemFields.State, OperationType.Equal, (int)settings.States[0]);
                    }
                    else
                        where.AddOneOfTerm(tableAlias, SystemFields.State, settings.States.Select(s => (int)s));
                }
            }
        }

        internal static void AddActualTerms(string tableAlias, TermBlock termBlock, int clientViewId, int? isDeleted = null)
        {
            if (isDeleted.HasValue)
                termBlock.AddTerm(tableAlias, SystemFields.IsDeleted, OperationType.Equal, isDeleted.Value);

            AddActualVersionTerms(tableAlias, termBlock, clientViewId);
        }

        internal static void AddActualVersionTerms(string tableAlias, TermBlock termBlock, int clientViewId)
        {
            AddActualVersionTerms(tableAlias, termBlock, clientViewId, true);
        }

        /// <summary>
        /// Adds an Or block of And blocks; with client view 5 it yields (IsActualVersion = 1 AND
        /// ClientViewID &lt;&gt; 5) OR (IsActualVersion = 0 AND ClientViewID = 5). The second
        /// branch is omitted when checkNotActual is false. The first And block is returned so
        /// callers can constrain only that branch.
        /// </summary>
        private static TermBlock AddActualVersionTerms(string tableAlias, TermBlock where, int clientViewId, bool checkNotActual)
        {
            var idrTermVersion = where.AddBlock(LogicalOperatorType.Or, "", "");
            var termsBlock = idrTermVersion.AddBlock(LogicalOperatorType.And, "", "");
            termsBlock.AddTerm(tableAlias, SystemFields.IsActualVersion, OperationType.Equal, 1);
            termsBlock.AddTerm(tableAlias, SystemFields.ClientViewID, OperationType.NotEqual, clientViewId);
            if (checkNotActual)
            {
                var termsBlock2 = idrTermVersion.AddBlock(LogicalOperatorType.And, "", "");
                termsBlock2.AddTerm(tableAlias, SystemFields.IsActualVersion, OperationType.Equal, 0);
                termsBlock2.AddTerm(tableAlias, SystemFields.ClientViewID, OperationType.Equal, clientViewId);
            }

            return termsBlock;
        }

        /// <summary>
        /// A positive client view gets the two-branch block, while zero or a negative value falls
        /// back to IsActualVersion = 1.
        /// </summary>
        public static void AddActualVersionTermsExtended(string tableAlias, TermBlock termBlock, int clientViewId)
        {
            if (clientViewId > 0)
                AddActualVersionTerms(tableAlias, termBlock, clientViewId);
            else
                termBlock.AddTerm(tableAlias, SystemFields.IsActualVersion, OperationType.Equal, 1);
        }
    }
}
