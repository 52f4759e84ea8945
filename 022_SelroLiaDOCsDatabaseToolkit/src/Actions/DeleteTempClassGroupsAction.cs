/*
 * Removes redundant class-to-parameter-group links, meaning groups that a class lists itself even
 * though an ancestor class already lists them. It first reads the class hierarchy through a
 * recursive CTE, ordered by depth, into ClassGroups nodes that each point to their base node. Next
 * it loads every class's group links into those nodes. Finally each node deletes its own rows for
 * groups an ancestor already holds, and keeps its in-memory set matching the table.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using ClassGroupFields = SelroLia.DOCs.DatabaseObjects.Fields.ClassGroups;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteTempClassGroupsAction : SetupAction
    {
        public DeleteTempClassGroupsAction()
            : base()
        {
        }

        protected override void Run(DatabaseSession session)
        {
            // Column order PK, BaseClassID, Name matters, because the reader below uses indexes 0,
            // 1 and 2.
            SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.Classes, "c", Database)
                .AddField("c", Fields.Classes.PK)
                .AddField("c", Fields.Classes.BaseClassID)
                .AddField("c", Fields.Classes.Name);

            // ClassTree(ID, Level) starts at root classes (BaseClassID = 0, Level 0) and adds each
            // child at its parent's Level + 1.
            query.RecursiveQuery = new CTEQueryBuilder("ClassTree", query).AddField("ID").AddField("Level");
            SelectQueryBuilder anchor = query.RecursiveQuery.RecursiveUnion.AddSelect(SystemTables.Classes)
                .AddField(Fields.Classes.PK).AddField("0").WithTerm(Fields.Classes.BaseClassID, "=", 0);
            SelectQueryBuilder recursiveSelect = query.RecursiveQuery.RecursiveUnion.AddSelect(SystemTables.Classes, "child");

            recursiveSelect.AddTemporaryTableJoin("ClassTree", "base").On.AddTerm("base", "ID", "=", "child", Fields.Classes.BaseClassID);

            recursiveSelect
                .AddField("child", Fields.Classes.PK)
                .AddField(recursiveSelect.Field("base", "Level") + " + 1")
                ;

            query.AddTemporaryTableJoin("ClassTree", "ct").On.AddTerm("ct", "ID", "=", "c", Fields.Classes.PK);

            // Sorting by Level puts every parent before its children, so the parent lookup below
            // finds it. Example: root A (level 0), then B with base A (level 1); A is added with a
            // null base, then B is linked to A's node.
            query.AddOrder("ct", "Level");
            query.AddOrder("c", Fields.Classes.Name);

            Dictionary<int, ClassGroups> id2classGroups = new Dictionary<int, ClassGroups>(500);

            using (DbDataReader reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    int id = reader.GetInt32(0);
                    int parent = reader.GetInt32(1);

                    ClassGroups classGroups = null;
                    // A root gets a null base. A class whose parent was not loaded is skipped, and
                    // so are all of its descendants.
                    if (parent == 0 || id2classGroups.TryGetValue(parent, out classGroups))
                    {
                        id2classGroups.Add(id, new ClassGroups(id, reader.GetString(2), classGroups));
                    }
                }
            }

            query = SelectQueryBuilder.Create(SystemTables.ClassGroups, Database)
                .AddFields(ClassGroupFields.ClassID, ClassGroupFields.GroupGuid);

            using (DbDataReader reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    ClassGroups classGroups = null;
                    // Links for classes outside the loaded tree are ignored.
                    if (id2classGroups.TryGetValue(reader.GetInt32(0), out classGroups))
                    {
                        classGroups.ParameterGroups.Add(reader.GetGuid(1));
                    }
                }
            }

            // Dictionary order does not matter here. A group removed from an ancestor's own set is
            // still held by a class above it, so Contains still finds it for the descendant.
            foreach (ClassGroups classGroups in id2classGroups.Values)
            {
                classGroups.DeleteTempGroups(Database);
            }
        }

        public override bool Visible
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// One class node: its own group set plus a link to its base class node, which forms a
        /// chain up to a root.
        /// </summary>
        private class ClassGroups
        {
            public ClassGroups(int id, string name, ClassGroups baseClass)
            {
                Id = id;
                Name = name;
                BaseClass = baseClass;

                ParameterGroups = new HashSet<Guid>();
            }

            public void DeleteTempGroups(DatabaseGateway database)
            {
                // A root has no ancestor to inherit from, so all of its links stay.
                if (BaseClass == null)
                {
                    return;
                }

                // Only groups that the base chain already provides are redundant; groups unique to
                // this class are kept.
                Guid[] parameterGroups = ParameterGroups.Where(g => BaseClass.Contains(g)).ToArray();

                if (parameterGroups.Length == 0)
                {
                    return;
                }

                DeleteQueryBuilder query = DeleteQueryBuilder.Create(SystemTables.ClassGroups, database);

                query.Where.AddTerm(ClassGroupFields.ClassID, "=", Id);
                query.Where.AddOneOfTerm(ClassGroupFields.GroupGuid, parameterGroups);

                query.ExecuteNonQuery(false);

                // Keeps the set matching the deleted rows, so later Contains calls from
                // descendants see the current state.
                foreach (Guid groupGuid in parameterGroups)
                {
                    ParameterGroups.Remove(groupGuid);
                }
            }

            public ClassGroups BaseClass
            {
                get;
                private set;
            }

            public int Id
            {
                get;
                private set;
            }

            public string Name
            {
                get;
                private set;
            }

            public HashSet<Guid> ParameterGroups
            {
                get;
                private set;
            }

            public override string ToString()
            {
                return Name;
            }

            /// <summary>
            /// Walks up the base chain recursively; &amp;&amp; binds tighter than ||, so the base
            /// is checked only when this set lacks the group and a base exists.
            /// </summary>
            public bool Contains(Guid groupGuid)
            {
                return ParameterGroups.Contains(groupGuid) || BaseClass != null && BaseClass.Contains(groupGuid);
            }
        }
    }
}
