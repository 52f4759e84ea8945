/*
 * Checks each hierarchy table named in the parameter groups for cycles in its parent links, and
 * reports each distinct cycle with its objects' ids, GUIDs and, where present, names. Run keeps a
 * SHA-256 instance in a field, loads the parameter groups and hands each hierarchy-table group to
 * Process. Process resolves the master table, loads the links through GetQuery and GetPreparedData
 * as child lists keyed by parent id, and walks them depth-first with an explicit stack of frames
 * instead of recursion. IsExistCycle turns a cycle's sorted ids into a GUID so that a cycle met
 * again from another start is reported only once, and OutputCycle prints it using rows from
 * GetDataForCycled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;

using Microsoft.Extensions.Logging;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

    using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;

    internal abstract partial class ComplexHierarchyCyclesDiagnostics : DatabaseDiagnostics
    {
        protected internal ComplexHierarchyCyclesDiagnostics()
            : base(DatabaseDiagnosticsTypes.ComplexHierarchyCyclesDiagnostics)
        {

        }

        /// <summary>
        /// Picks the platform subclass by server type; any other server type throws
        /// PlatformNotSupportedException naming the method, the variable and its value.
        /// </summary>
        internal static ComplexHierarchyCyclesDiagnostics Create(DatabaseServerType serverType) => serverType switch
        {
            DatabaseServerType.SqlServer => SqlServerComplexHierarchyCyclesDiagnostics.Create(),
            DatabaseServerType.Oracle => OracleComplexHierarchyCyclesDiagnostics.Create(),
            DatabaseServerType.PostgreSql => PostgreSqlComplexHierarchyCyclesDiagnostics.Create(),
            _ => throw new PlatformNotSupportedException(string.Format("method: \"{0}\"; variable: \"{1}\"; value: \"{2}\"", nameof(Create), nameof(serverType), serverType))
        };

        internal override void Run(DatabaseDiagnosticsContext context)
        {
            // IsExistCycle reads the algorithm through the field and throws if it is null, so it
            // must be set before any Process call; the local copy lets the finally block dispose
            // it.
            var hashAlgorithm = _hashAlgorithm = SHA256.Create();
            try
            {
                // When the parameter groups table is missing, the context informs about it and the
                // check ends without touching any hierarchy table.
                context.VerifyAndInformIfNoSystemTable(SystemTables.ParameterGroups, out bool hasNo);
                if (hasNo)
                {
                    return;
                }
                context.LoadParameterGroups();

                context.GetParameterGroups(ParameterGroupType.HierarchyTable).ForEach(x => Process(context, x));
            }
            catch (QueryExecuteException e)
            {
                // A hierarchy table without the columns this check reads (ObjectId, ParentId,
                // Deleted) stops the check with the server's reason, and the run goes on.
                context.DiagnosticsFailMessage = e.Message;
                // The failure text is kept on the context and rethrown wrapped, with the query
                // exception as the inner exception.
                throw new DatabaseDiagnosticsException(e.Message, e);
            }
            finally
            {
                hashAlgorithm?.Dispose();
            }
        }

        private void Process(DatabaseDiagnosticsContext context,
            XElement hierarchyTable)
        {
            var informer = context.Informer;
            var logger = context.Logger;

            string hierarchyTableName = hierarchyTable.Attribute(ParameterGroups.TableName).Value;

            informer.ObjectNameForRunningNote = hierarchyTableName;

            string runningMessage = string.Format(Resources.InfoTableDiagnosticsBegin, hierarchyTableName);

            // Records whether the table's begin line has been written; error output later writes
            // it on demand, so an error never appears without its table heading.
            bool isStartOutput = !context.Settings.OutputOnlyErrors;

            if (!context.Settings.OutputOnlyErrors)
            {
                informer.WriteLine(runningMessage, Color.Yellow);
            }

            logger.LogInformation(runningMessage);

            // Both this id and masterGroupId below are parsed from the same MasterGroupID
            // attribute; int.Parse throws if the attribute text is not a number.
            int ruleMasterTableId = int.Parse(hierarchyTable.Attribute(ParameterGroups.MasterGroupID).Value);

            if (!context.IsTableExist(ruleMasterTableId))
            {
                context.NoErrors = false;
                // This skip writes no end line, and its note has no indent.
                context.InformAboutSkippingBecauseOfNonexistentTable(ruleMasterTableId, hierarchyTableName, "");
                return;
            }

            int masterGroupId = int.Parse(hierarchyTable.Attribute(ParameterGroups.MasterGroupID).Value);

            XElement? master = null;

            // The master group's table name is read from the Info element under the group
            // document's root.
            if (context.ParameterGroups.TryGetValue(masterGroupId, out XDocument @group))
            {
                master = @group.Root.Element("Info");
            }

            if (master is null || !context.IsTableExist(masterGroupId))
            {
                context.NoErrors = false;

                // With OutputOnlyErrors the begin line was held back, so it is written now, before
                // the skip note and the end line.
                if (!isStartOutput)
                {
                    informer.WriteLine(runningMessage, Color.Yellow);
                }

                if (master is null)
                {
                    context.InformAboutSkippingBecauseOfUnboundParameterGroup(masterGroupId, "    ");
                }
                else
                {
                    context.InformAboutSkippingBecauseOfNonexistentTable(masterGroupId, master.Attribute(ParameterGroups.TableName).Value, "    ");
                }

                runningMessage = string.Format(Resources.InfoTableDiagnosticsEnd, hierarchyTableName);

                informer.WriteLine(runningMessage, Color.Green);

                logger.LogInformation(runningMessage);
                return;
            }

            string masterTableName = master.Attribute(ParameterGroups.TableName).Value;

            var data = GetPreparedData(context, hierarchyTableName, masterTableName);

            // okPks holds objects whose subtrees are fully walked; invalidPks holds objects
            // finished during the current traversal whose subtree reached a cycle; cycles holds
            // the GUID keys of cycles already reported for this table.
            var okPks = new SortedSet<int>();
            var invalidPks = new SortedSet<int>();
            var cycles = new SortedSet<Guid>();

            // The explicit stack: below the top it holds only Return frames, one for each ancestor
            // on the current path, so it doubles as the path searched for cycles.
            var cycledPathPks = new List<PseudoStackFrame>();
            // A traversal starts from each child of every parent key, not only from the roots
            // under key 0, so cycles that no root reaches are found too.
            foreach (int keyPk in data.Keys)
            {
                for (int i = 0; i < data[keyPk].Count; i++)
                {
                    var current = data[keyPk][i];

                    int currentId = current.Id;

                    if (okPks.Contains(currentId))
                    {
                        continue;
                    }

                    // control is the index of the top frame; it drops to -1 when the stack is
                    // empty and the traversal ends.
                    int control = 0;

                    { // Call.
                        // The Call frame carries no object; the object to enter is passed in
                        // currentId and currentPk.
                        cycledPathPks.Add(new PseudoStackFrame { Control = PseudoRecursionControl.Call });

                        int currentPk = current.Pk;
                        int childIndex;
                        bool cycled = false;

                        while (control >= 0)
                        {
                            var item = cycledPathPks[control];

                            if (item.Control == PseudoRecursionControl.Call)
                            {
                                {
                                    // A Call frame is popped at once, so the ancestors' Return
                                    // frames are all that remain to search.
                                    cycledPathPks.RemoveAt(control);
                                    control--;

                                    {
                                        int j = 0;
                                        for (; j < cycledPathPks.Count; j++)
                                        {
                                            item = cycledPathPks[j];
                                            if (item.ObjectId == currentId)
                                            {
                                                break;
                                            }
                                        }

                                        // Example: links 1→2, 2→3 and 3→1, starting at 2. Entering
                                        // 2, then 3, then 1 leaves Return frames for 2, 3 and 1;
                                        // entering 2 again finds it at j = 0, so the cycle is 2,
                                        // 3, 1.
                                        if (j < cycledPathPks.Count)
                                        {
                                            // The frames from j to the top are the cycle's
                                            // objects, from the repeated one down to the direct
                                            // parent. These queries are lazy and are enumerated
                                            // again by IsExistCycle and OutputCycle, before the
                                            // stack changes.
                                            var cycledIds = cycledPathPks.Skip(j).Select(x => new ObjectIdAndPk(x.ObjectId, x.ObjectPk));

                                            var cycledPathIds = cycledIds.Select(x => x.Id);
                                            var cycledPathPks1 = cycledIds.Select(x => x.Pk);

                                            if (!IsExistCycle(cycledPathIds, cycles))
                                            {
                                                context.NoErrors = false;
                                                OutputCycle(context, cycledPathPks1, masterGroupId, runningMessage, ref isStartOutput);
                                            }

                                            // The repeated object is not entered again; continuing
                                            // pops the parent's Return frame, which ORs this flag
                                            // into the parent's, so every ancestor on the path
                                            // ends up in invalidPks rather than okPks.
                                            cycled = true;

                                            continue;
                                        }
                                    }

                                    // An object's children are found by using its id as the
                                    // ParentId key. An object with no entry is a leaf and is
                                    // finished at once.
                                    if (data.ContainsKey(currentId))
                                    {
                                        // A newly entered object starts unflagged; its parent's
                                        // flag is saved in the parent's Return frame.
                                        cycled = false;
                                        childIndex = 0;
                                    }
                                    else
                                    {
                                        okPks.Add(currentId);

                                        cycled = false;
                                        continue;
                                    }
                                }
                            }
                            else // Return.
                            {
                                // Resumes the parent at its next child, restoring its id and key;
                                // its saved flag is ORed with the flag the finished child left
                                // behind.
                                var pseudoFrame = cycledPathPks[control];
                                currentId = pseudoFrame.ObjectId;
                                currentPk = pseudoFrame.ObjectPk;
                                childIndex = pseudoFrame.ChildIndex + 1;
                                cycled |= pseudoFrame.Cycled;
                                cycledPathPks.RemoveAt(control);
                                control--;
                            }

                            int previousId = currentId;
                            int previousPk = currentPk;

                            // The key is present here: a Call gets this far only when the object
                            // has children, and a Return frame is pushed only by an object that
                            // has children.
                            var currents = data[previousId];

                            bool skip = false;

                            for (; childIndex < currents.Count; childIndex++)
                            {
                                current = currents[childIndex];

                                currentId = current.Id;

                                // Finished children are skipped. For the first unfinished child, a
                                // Return frame for the parent holding this child's index is pushed
                                // under a Call frame, and control moves two slots up to the Call.
                                if (!okPks.Contains(currentId))
                                {
                                    currentPk = current.Pk;
                                    cycledPathPks.Add(new PseudoStackFrame(PseudoRecursionControl.Return, previousId, previousPk, childIndex, cycled));
                                    cycledPathPks.Add(new PseudoStackFrame { Control = PseudoRecursionControl.Call });
                                    control += 2;

                                    skip = true;

                                    break;
                                }
                            }

                            // No unfinished child remains, so the object is finished, as invalid
                            // when its subtree reached a cycle and as OK otherwise.
                            if (!skip)
                            {
                                if (cycled)
                                {
                                    invalidPks.Add(previousId);
                                }
                                else
                                {
                                    okPks.Add(previousId);
                                }
                            }
                        }
                    }

                    // Flagged objects stay out of okPks until the traversal ends, so other paths
                    // in the same traversal still enter them and can meet cycles through them;
                    // afterwards no later start walks them again.
                    okPks.UnionWith(invalidPks);
                    invalidPks.Clear();
                }
            }

            runningMessage = string.Format(Resources.InfoTableDiagnosticsEnd, hierarchyTableName);

            // Since isStartOutput starts as !OutputOnlyErrors, the end line is written exactly
            // when the begin line was, either at the start or when a cycle forced it.
            if (!context.Settings.OutputOnlyErrors | isStartOutput)
            {
                informer.WriteLine(runningMessage, Color.Green);
            }

            logger.LogInformation(runningMessage);
        }

        /// <summary>
        /// Groups rows by ParentId. Each list holds (Id, Id) pairs in query order: an object's id is
        /// also its row's key.
        /// </summary>
        private static SortedDictionary<int, List<ObjectIdAndPk>> GetPreparedData(DatabaseDiagnosticsContext context, string hierarchyTableName, string masterTableName)
        {
            var data = new SortedDictionary<int, List<ObjectIdAndPk>>();

            var queryResult = DatabaseDiagnosticsHelper.GetSelectQueryResultData(GetQuery(context, hierarchyTableName, masterTableName));

            for (int i = 0; i < queryResult.Count; i++)
            {
                // Rows with no link carry a null parent, read as 0, so all such objects share one
                // key.
                int keyPk = queryResult[i].GetInt32(SystemFields.ParentId);

                if (!data.ContainsKey(keyPk))
                {
                    data[keyPk] = new List<ObjectIdAndPk>();
                }

                data[keyPk].Add(new ObjectIdAndPk(queryResult[i].GetInt32(SystemFields.Id),
                    queryResult[i].GetInt32(SystemFields.Id)));
            }

            return data;
        }

        /// <summary>
        /// Writes the table heading first if it is still pending and sets isStartOutput through ref
        /// so that Process also writes the end line. Each object is printed as "[id, {guid}]", plus
        /// its quoted name when the master table has a Name column; the log gets the text without
        /// the name.
        /// </summary>
        private static void OutputCycle(DatabaseDiagnosticsContext context,
            IEnumerable<int> cycledPathPks, int masterGroupId, string startMessage, ref bool isStartOutput)
        {
            var informer = context.Informer;
            var logger = context.Logger;

            string masterTableName = context.GetTableName(masterGroupId);
            bool hasName = context.IsTableHasColumn(masterTableName, "Name").Value;

            if (!isStartOutput)
            {
                informer.WriteLine(startMessage, Color.Yellow);
                isStartOutput = true;
            }

            context.WriteError(Resources.ErrorComplexHierarchyCyclesDiagnosticsHasCycle);

            var data = GetDataForCycled(context, masterTableName, hasName, cycledPathPks);

            foreach (int pk in cycledPathPks)
            {
                // The lookup is by row key; the keys passed in are the same ids, since
                // GetPreparedData stores each id as its own key.
                var extendedGuid = data[pk];

                string name = string.Empty;

                if (hasName)
                {
                    name = extendedGuid.Name;
                }

                string objectDescription = string.Format("[{0}, {{{1}}}]", extendedGuid.Id, extendedGuid.Guid);

                string outputMessage = string.Concat("    ", "    ", "    ",
                    hasName ? $"{objectDescription} \"{name}\"" : objectDescription);

                informer.WriteLine(outputMessage);

                logger.LogInformation(objectDescription);
            }
        }

        /// <summary>
        /// Returns whether this set of ids was seen before and records it if not; the same objects
        /// give the same key whatever object the cycle was entered from, because the ids are sorted
        /// first.
        /// </summary>
        private bool IsExistCycle(IEnumerable<int> cycledPathIds, SortedSet<Guid> cycles)
        {
            if (_hashAlgorithm is null)
            {
                throw new InvalidOperationException(nameof(_hashAlgorithm));
            }

            // Sort cycle object ids.
            var sortedSet = new SortedSet<int>(cycledPathIds);

            const int GuidSize = sizeof(byte) * 16;

            // Four bytes per id; a cycle of 3 objects gives 12 bytes, in the machine's byte order.
            var sortedCyclePathIdsBytes = new byte[sizeof(int) * sortedSet.Count];

            Buffer.BlockCopy(sortedSet.ToArray(), 0, sortedCyclePathIdsBytes, 0, sortedCyclePathIdsBytes.Length);

            sortedSet.Clear();

            // Hash.
            var sortedCyclePathIdsBytesHash = _hashAlgorithm.ComputeHash(sortedCyclePathIdsBytes);

            // Create GUID.
            var sortedCyclePathIdsBytesHash16Bytes = new byte[GuidSize];

            // SHA-256 gives 32 bytes; the first 16 form the GUID.
            Array.Copy(sortedCyclePathIdsBytesHash, sortedCyclePathIdsBytesHash16Bytes, GuidSize);

            var findCycleGuid = new Guid(sortedCyclePathIdsBytesHash16Bytes);

            // If found then detected, else undetected.
            bool isExistCycle = cycles.Contains(findCycleGuid);

            if (!isExistCycle)
            {
                cycles.Add(findCycleGuid);
            }

            return isExistCycle;
        }

        /// <summary>
        /// One child entry; in this class Pk always equals Id.
        /// </summary>
        protected record struct ObjectIdAndPk(int Id, int Pk);

        protected enum PseudoRecursionControl
        {
            Call,
            Return
        }

        /// <summary>
        /// A Return frame holds an ancestor, its key, the index of the child being walked and the
        /// ancestor's flag before that child; a Call frame uses only Control.
        /// </summary>
        protected record struct PseudoStackFrame(PseudoRecursionControl Control, int ObjectId, int ObjectPk, int ChildIndex, bool Cycled);

        /// <summary>
        /// One master row to print: id, GUID and name, with an empty name when the table has no
        /// Name column.
        /// </summary>
        protected record struct ExtendedGuidKey(int Id, Guid Guid, string Name);
    }
}

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures
{
    partial class ComplexHierarchyCyclesDiagnostics
    {
        /// <summary>
        /// Set by Run before any table is processed and disposed in Run's finally block.
        /// </summary>
        private HashAlgorithm _hashAlgorithm;

        /// <summary>
        /// The master table's rows of a cycle, by their row key: object id, GUID and, when the
        /// table has the Name column, the name.
        /// </summary>
        private static Dictionary<int, ExtendedGuidKey> GetDataForCycled(DatabaseDiagnosticsContext context, string masterTableName, bool hasName, IEnumerable<int> cycledPathPks)
        {
            // The set gives fast membership checks while filtering rows.
            var pks = new HashSet<int>(cycledPathPks);
            var naming = context.DatabaseInfo.Database.Naming;

            // The query reads every row of the master table; only the cycle's ids are kept,
            // filtered in memory.
            var query = Database.Select.SelectQueryBuilder.Create(naming.GetTableName(masterTableName), context.DatabaseInfo.Database);
            query.AddFields(masterTableName, new[] { SystemFields.Id, SystemFields.ObjectGuid });
            if (hasName)
            {
                query.AddField(masterTableName, "Name");
            }

            // ToDictionary throws ArgumentException if two kept rows share an id.
            return DatabaseDiagnosticsHelper.GetSelectQueryResultData(query)
                .Where(record => pks.Contains(record.GetInt32(SystemFields.Id)))
                .ToDictionary(
                    record => record.GetInt32(SystemFields.Id),
                    record => new ExtendedGuidKey(
                        record.GetInt32(SystemFields.Id),
                        ValuesHelper.Convert(record.GetValue(SystemFields.ObjectGuid), Guid.Empty),
                        // The name as its value's text: the Users' Name column holds a Guid.
                        hasName ? Convert.ToString(record["Name"]) : string.Empty));
        }

        /// <summary>
        /// Builds a select of the master table, left outer joined to a subquery of the hierarchy
        /// table's links, that returns each object's id with its parent id, ordered by parent id.
        /// </summary>
        private static Database.Select.SelectQueryBuilder GetQuery(DatabaseDiagnosticsContext context, string hierarchyTableName, string masterTableName)
        {
            var naming = context.DatabaseInfo.Database.Naming;

            // A fresh GUID string serves as the subquery's alias.
            string anonymousHierarchyTableName = Guid.NewGuid().ToString();

            // Query to get hierarchy.

            var selectQuery = Database.Select.SelectQueryBuilder.Create(naming.GetTableName(hierarchyTableName), context.DatabaseInfo.Database);

            // Grouping by both columns keeps one row per distinct link; an object with two parents
            // keeps both rows and so lands in two child lists.
            selectQuery.AddFields(hierarchyTableName, new[] { SystemFields.ObjectId, SystemFields.ParentId })
                .AddGroup(SystemFields.ObjectId) // Remove duplicates.
                .AddGroup(SystemFields.ParentId);

            // Only links not deleted count as hierarchy links, as for the hierarchy's readers.
            selectQuery.Where.AddTermEquals(hierarchyTableName, SystemFields.Deleted, 0);

            var query = Database.Select.SelectQueryBuilder.Create(naming.GetTableName(masterTableName), context.DatabaseInfo.Database);

            // The object's id is the master row's: a root object has no link row, and its id read
            // from the link would be null, taken as 0.
            query.AddFields(anonymousHierarchyTableName, new[] { SystemFields.ParentId })
                .AddFields(masterTableName, new[] { SystemFields.Id })
                .AddOrder(SystemFields.ParentId);

            var join = query.AddJoinQuery(selectQuery, anonymousHierarchyTableName, Database.Select.JoinType.LeftOuter);

            join.On.AddTermEquals(anonymousHierarchyTableName, SystemFields.ObjectId, masterTableName, SystemFields.Id);

            // These are conditions of the left outer join, so a master row that fails them is
            // still returned, with a null parent.
            join.On.AddTermEquals(masterTableName, SystemFields.IsActualVersion, 1);
            join.On.AddTermEquals(masterTableName, SystemFields.IsDeleted, 0);

            return query;
        }
    }
}
