using System;
using System.Collections.Generic;
using DdxTablesInfoReader.Commons.Extensions;
using NLog;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DbObfuscatorCore.Classes;
using SelroLia.DOCs.DbObfuscatorCore.Enums;
using SelroLia.DOCs.DbObfuscatorCore.Extensions;
using SelroLia.DOCs.DbObfuscatorCore.Properties;
using SelroLia.DOCs.Database.Structure.TableModel;

namespace SelroLia.DOCs.DbObfuscatorCore.Helpers
{
   // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
   using Resources = SelroLia.DOCs.DbObfuscatorCore.Properties.Resources;

   internal static class ReferencesInfoReader
    {
        #region Methods
        /// <summary>
        /// Logging is optional; with a null logger every Info call is skipped through the
        /// null-conditional operator.
        /// </summary>
        internal static List<ReferenceInfo> GetReferences(DatabaseInfo databaseInfo, DdoSettings settings, ILogger logger = null)
        {
            DdoChecksHelper.CheckSettings(settings);
            // The check's second argument is true unless settings.AllowNoDocsDatabase is set,
            // whereas GetAllReferencesId always passes true.
            DdoChecksHelper.CheckDatabaseInfo(databaseInfo, !settings.AllowNoDocsDatabase);

            var referencesInfoCollection = new List<ReferenceInfo>();
            // The ids are read through a separate clone and session, which are closed again before
            // the main clone below is opened.
            var allReferencesId = GetAllReferencesId(databaseInfo, settings.DdoDatabaseName, settings.Database.DatabasePassword);

            using (var ddoDatabase = databaseInfo.Database.Clone(settings.DdoDatabaseName, settings.Database.DatabasePassword))
            {
                ddoDatabase.CommandTimeout = 36000;

                // This session is opened on the original gateway, not on ddoDatabase, and spans
                // the loading of all tables and links.
                using (databaseInfo.Database.CreateSession())
                {
                    var parameterGroupsGateway = new ParameterGroupsGateway(ddoDatabase);
                    var parameterGroups = parameterGroupsGateway.GetParameterGroups(allReferencesId, true, false);

                    // Both sets ignore case, so the entries CONTRACTS and Contracts match the same
                    // table or caption.
                    var excluded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    var included = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    // Each list counts only when its Use flag is set and the list is not null;
                    // otherwise its set stays empty.
                    if (settings.UseExcluded && settings.ExcludedReferences != null)
                        settings.ExcludedReferences.ForEach(delegate(string reference) { excluded.Add(reference); });

                    if (settings.UseIncluded && settings.IncludedReferences != null)
                        settings.IncludedReferences.ForEach(delegate(string reference) { included.Add(reference); });

                    // Shared by tables and links, this removes items in place from the list it is
                    // given.
                    void ProcessExcludeInclude(List<ParameterGroup> groups) {
                    	// A group is dropped when any one of its four identifiers is excluded:
                    	// GUID string, numeric id, table name or caption.
                    	groups.RemoveAll(ax => excluded.Contains(ax.Key.Guid.ToString()) ||
                        						excluded.Contains(((PrimaryKey)ax.Key).Id.ToString()) ||
                        						excluded.Contains(ax.TableName) ||
                        						excluded.Contains(ax.Caption));
                        // An empty include set means no include filter. Otherwise a group survives
                        // only if at least one of the same four identifiers is included. Exclusion
                        // runs first, so a group named in both lists is dropped.
                        if (included.Count > 0) {
                        	groups.RemoveAll(ay => !included.Contains(ay.Key.Guid.ToString()) &&
                                						 !included.Contains(((PrimaryKey)ay.Key).Id.ToString()) &&
                                						 !included.Contains(ay.TableName) &&
                                						 !included.Contains(ay.Caption));
                        }
                    }

                    // CloneOnly (0) and a lone Disabled bit skip both branches, while Default runs
                    // both.
                    if ((settings.ObfuscateMode & ObfuscateMode.References) == ObfuscateMode.References)
                    {
                        logger?.Info(Resources.ReferencesDescriptionsLoading);
                        var tables = parameterGroups.GetTables();
                        
                        ProcessExcludeInclude(tables);

                        tables.ForEach(delegate(ParameterGroup parameterGroup)
                        {
                            logger?.Info(Resources.ReferenceDescriptionLoading + " '" + parameterGroup.Caption + "' ('" + parameterGroup.TableName + "')");
                            // The result of TryAddGroup is ignored, so a rejected group is dropped
                            // silently after its loading message. Tables are added before links,
                            // so when an id appears in both, the table entry is the one kept.
                            referencesInfoCollection.TryAddGroup(ddoDatabase, parameterGroup, settings);
                        });
                    }

                    if ((settings.ObfuscateMode & ObfuscateMode.Links) == ObfuscateMode.Links)
                    {
                        logger?.Info(Resources.ReferencesLinksDescriptionsLoading);
                        var links = parameterGroups.GetLinks();

                        ProcessExcludeInclude(links);

                        links.ForEach(delegate(ParameterGroup link)
                        {
                            logger?.Info(Resources.LinkDescriptionLoading + " '" + link.Caption + "' ('" + link.TableName + "')");
                            referencesInfoCollection.TryAddGroup(ddoDatabase, link, settings);
                        });
                    }
                }
            }

            // When TruncateReferences is null, every TruncateOnly keeps its default of false.
            if (settings.TruncateReferences != null)
                referencesInfoCollection.ForEach(delegate(ReferenceInfo referenceInfo)
                {
                    // Both the uppercase and the as-stored forms of GUID, table name and caption
                    // are looked up, together with the id. For table Contracts, the entries
                    // CONTRACTS and Contracts are tried. Every group gets assigned, so unmatched
                    // ones are set to false.
                    referenceInfo.TruncateOnly = (settings.TruncateReferences.Contains(referenceInfo.Key.Guid.ToString().ToUpperInvariant()) ||
                        settings.TruncateReferences.Contains(referenceInfo.Key.Guid.ToString()) ||
                        settings.TruncateReferences.Contains(((PrimaryKey)referenceInfo.Key).Id.ToString()) ||
                        settings.TruncateReferences.Contains(referenceInfo.TableName.ToUpperInvariant()) ||
                        settings.TruncateReferences.Contains(referenceInfo.TableName) ||
                        settings.TruncateReferences.Contains(referenceInfo.Caption.ToUpperInvariant()) ||
                        settings.TruncateReferences.Contains(referenceInfo.Caption)) == true;
                });

            return referencesInfoCollection;
        }

        /// <summary>
        /// Returns the primary key of every row in the ParameterGroups system table, unfiltered,
        /// read inside a session named GetAllReferencesId.
        /// </summary>
        private static List<int> GetAllReferencesId(DatabaseInfo databaseInfo, string ddoDatabaseName, string ddoDatabasePassword)
        {
            DdoChecksHelper.CheckDatabaseInfo(databaseInfo, true);

            using (var databaseGateway = databaseInfo.Database.Clone(ddoDatabaseName, ddoDatabasePassword))
                using (databaseGateway.CreateSession("GetAllReferencesId"))
                {
                    var getReferencesQuery = SelectQueryBuilder.Create(SystemTables.ParameterGroups, databaseGateway).AddField(ParameterGroups.PK);
                    return getReferencesQuery.ExecuteList<int>();
                }
        }
        #endregion
    }
}
