/*
 * Deletes class-to-group rows that a class inherits anyway: a group GUID linked to a class is
 * removed from it when any ancestor class also has it. Run reads the class tree with a recursive
 * query ordered by depth and builds one ClassGroups node per class, linked to its base node. It
 * then loads all class-group rows into those nodes and lets each node delete its redundant rows.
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
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Permissions;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

using ClassGroupFields = SelroLia.DOCs.DatabaseObjects.Fields.ClassGroups;

namespace SelroLia.DOCs.ServerSetup.Actions
{
public class DeleteTempClassGroupsAction : SetupAction
{
	private class ClassGroups
	{
		public ClassGroups(int id, string name, ClassGroups baseClass)
		{
			this.Id = id;
			this.Name = name;
			this.BaseClass = baseClass;
			this.ParameterGroups = new HashSet<Guid>();
		}
		public ClassGroups BaseClass { get; private set; }
		public int Id { get; private set; }
		public string Name { get; private set; }
		public HashSet<Guid> ParameterGroups { get; private set; }

		public override string ToString() => Name;

		public void DeleteTempGroups(DatabaseGateway database)
		{
			if (BaseClass == null)
				return;

			// A group is redundant when the base class or any ancestor has it. For example, base A
			// with {G1} and child B with {G1, G2} gives B the deletion list {G1}. Root classes
			// return early and keep all their groups.
			var deletedGroups = ParameterGroups.Where(BaseClass.Contains).ToArray();
			if (deletedGroups.Length > 0)
			{
				var query = DeleteQueryBuilder.Create(SystemTables.ClassGroups, database);
				query.Where.AddTerm(ClassGroupFields.ClassID, "=", this.Id);
				query.Where.AddOneOfTerm(ClassGroupFields.GroupGuid, deletedGroups);
				query.ExecuteNonQuery();
				// Removing the deleted GUIDs keeps the set in step with the table, so later
				// Contains calls from descendant classes see only what remains.
				foreach (var deletedGroup in deletedGroups)
					this.ParameterGroups.Remove(deletedGroup);
			}
		}

		/// <summary>
		/// Walks up the BaseClass chain, so one lookup costs one set check per inheritance level.
		/// </summary>
		public bool Contains(Guid groupGuid) => ParameterGroups.Contains(groupGuid) || (BaseClass != null && BaseClass.Contains(groupGuid));
	}
		
	public DeleteTempClassGroupsAction()
	{
	}

	/// <inheritdoc />
	protected override void Run(DatabaseSession session)
	{
		var hierarchyQuery = SelectQueryBuilder.Create(SystemTables.Classes, "c", Database)
			.AddField("c", Classes.PK)
			.AddField("c", Classes.BaseClassID)
			.AddField("c", Classes.Name);
		// ReSharper disable once PossibleNullReferenceException
		hierarchyQuery.RecursiveQuery = new CTEQueryBuilder("ClassTree", hierarchyQuery)
			.AddField("ID")
			// ReSharper disable once PossibleNullReferenceException
			.AddField("Level");
		
		// The anchor rows are the root classes, whose BaseClassID is 0, placed at level 0.
		hierarchyQuery.RecursiveQuery
			.RecursiveUnion
			.AddSelect(SystemTables.Classes)
			.AddField(Classes.PK)
			.AddField("0")
			.WithTerm(Classes.BaseClassID, "=", 0);
		
		var childQuery = hierarchyQuery.RecursiveQuery
			.RecursiveUnion.AddSelect(SystemTables.Classes, "child");
		// Each recursive step joins a class to its already found base row and gives it a level one
		// higher than that base.
		childQuery.AddTemporaryTableJoin("ClassTree", "base", JoinType.LeftOuter).On.AddTerm("base", "ID", "=", "child", Classes.BaseClassID);
		childQuery
			.AddField("child", Classes.PK)
			.AddField(childQuery.Field("base", "Level") + " + 1");
		
		hierarchyQuery.AddTemporaryTableJoin("ClassTree", "ct", JoinType.LeftOuter).On.AddTerm("ct", "ID", "=", "c", Classes.PK);
		// ReSharper disable once PossibleNullReferenceException
		hierarchyQuery.AddOrder("ct", "Level").AddOrder("c", Classes.Guid);

		Dictionary<int, ClassGroups> classes = new Dictionary<int, ClassGroups>(500);
		using (var reader = hierarchyQuery.ExecuteReader())
		{
			while (reader.Read())
			{
				int classId = reader.GetInt32(0);
				int baseId = reader.GetInt32(1);
				ClassGroups c = null;
				// A class is added only if it is a root or its base was already added. Otherwise
				// the row is skipped, and its group rows are ignored later.
				if (baseId == 0 || classes.TryGetValue(baseId, out c))
					classes.Add(classId, new ClassGroups(classId, reader.GetString(2), c));
			}
		}

		var groupsQuery = SelectQueryBuilder.Create(SystemTables.ClassGroups, Database)
			.AddFields(ClassGroupFields.ClassID, ClassGroupFields.GroupGuid);
		using (var reader = groupsQuery.ExecuteReader())
		{
			while (reader.Read())
			{
				// Group rows for classes missing from the tree are dropped.
				if (classes.TryGetValue(reader.GetInt32(0), out var c))
					c.ParameterGroups.Add(reader.GetGuid(1));
			}
		}

		foreach (var c in classes.Values)
			c.DeleteTempGroups(Database);
	}

	/// <inheritdoc/>
	public override bool Visible
	{
		get { return false; }
	}

	/// <inheritdoc />
	public override string ActionComment => Strings.Texts.DeleteTempClassGroupsAction;
}
}
