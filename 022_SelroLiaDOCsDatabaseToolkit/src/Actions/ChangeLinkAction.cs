/*
 * Copies link rows from the from-link parameter group into the to-link group with an
 * insert-select, then deletes those rows from the from-link group. The same WHERE filter is
 * applied to both queries, so the deleted rows are the ones that were copied. Insert runs before
 * delete; reversing them would lose the rows. With no class list, the filter is empty and every
 * row moves. If any of the three groups cannot be loaded, the action does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class ChangeLinkAction : SetupAction
	{
		/// <summary>
		/// Class GUIDs that restrict which masters' links move; null means no restriction.
		/// </summary>
		private List<Guid> _forClasses;
		private Guid _fromLinkId;
		private Guid _refId;
		private Guid _toLinkId;

		public ChangeLinkAction(Guid referenceId, Guid fromLinkId, Guid toLinkId, IEnumerable<Guid> forClasses = null)
		{
			_refId = referenceId;
			_fromLinkId = fromLinkId;
			_toLinkId = toLinkId;

			// A null sequence leaves _forClasses null, which FillWhereTerm treats as "move all
			// links".
			if (forClasses != null)
				_forClasses = forClasses.ToList();
		}

		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);

			ParameterGroup reference = parameterGroupsGateway.GetParameterGroup(_refId, false, false);
			ParameterGroup fromLink = parameterGroupsGateway.GetParameterGroup(_fromLinkId, false, false);
			ParameterGroup toLink = parameterGroupsGateway.GetParameterGroup(_toLinkId, false, false);

			// A missing reference, source or target group ends the action before any query runs.
			if (fromLink == null || toLink == null || reference == null)
				return;

			InsertSelectQueryBuilder insertSelectQueryBuilder = InsertSelectQueryBuilder.Create(fromLink, toLink, Database);
			// The identical filter is built again for the delete so both statements hit the same
			// rows.
			FillWhereTerm(insertSelectQueryBuilder.Where, reference, fromLink);
			insertSelectQueryBuilder.ExecuteNonQuery(false);

			DeleteQueryBuilder delete = DeleteQueryBuilder.Create(fromLink, Database);
			FillWhereTerm(delete.Where, reference, fromLink);
			delete.ExecuteNonQuery(false);
		}

		/// <summary>
		/// Adds "MasterID IN (ObjectId of reference rows whose ClassId is IN (PKs of Classes with
		/// the given GUIDs))" to the term block. Nothing is added when no classes were given.
		/// </summary>
		private void FillWhereTerm(TermBlock where, ParameterGroup referenceGroup, ParameterGroup fromLinkGroup)
		{
			if (_forClasses == null || _forClasses.Count == 0)
				return;

			var forClassesBuilder = SelectQueryBuilder.Create(SystemTables.Classes, Database)
				.AddField<Fields.Classes>(Fields.Classes.PK)
				.WithOneOfTerm(Fields.Classes.Guid, _forClasses);

			var subSelect = SelectQueryBuilder.Create(referenceGroup, Database)
				.AddField<SystemFields>(SystemFields.ObjectId)
				.WithOneOfTerm(SystemFields.ClassId, forClassesBuilder);

			where.AddOneOfTerm<LinkSystemFields>(LinkSystemFields.MasterID, subSelect);
		}

		public override bool Visible { get { return false; } }
	}
}
