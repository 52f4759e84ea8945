/*
 * Collects the keys of parameter groups that pass a filter (by default HierarchyType not 0) and
 * switches each group's reference activity off and then back on through ParameterGroupsGateway.
 * Run builds the select and lets the virtual BuildSelectGroupsQuery add Where terms. It reads
 * every key into a list before any update starts, so the reader is closed first. When no group
 * matches, no gateway is created.
 */
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ActivateReferencesAction : SetupAction
	{
		#region Fields
		/// <summary>
		/// Table alias for the parameter groups table; the subclass writes the literal "pg", so
		/// both must change together.
		/// </summary>
		private const string _pgAlias = "pg";
		#endregion

		#region Constructors
		public ActivateReferencesAction(string name = null)
			: base(name)
		{
		}
		#endregion

		#region Protected methods
		protected override void Run(DatabaseSession session)
		{
			SelectQueryBuilder groupsSelect = SelectQueryBuilder.Create(SystemTables.ParameterGroups, _pgAlias, Database);
			groupsSelect.AddField(_pgAlias, ParameterGroups.PK);
			BuildSelectGroupsQuery(groupsSelect);

			List<int> referenceIds = new List<int>();
			using (DbDataReader reader = groupsSelect.ExecuteReader())
			{
				while (reader.Read())
				{
					// Column 0 is the primary key, the only field added to the select.
					referenceIds.Add(reader.GetInt32(0));
				}
			}

			if (referenceIds.Count == 0)
				return;

			ParameterGroupsGateway gateway = new ParameterGroupsGateway(Database, DefaultSession);
			foreach (int referenceId in referenceIds)
			{
				gateway.SetReferenceActivityStatus(referenceId, false);
				// For every key, false is set before true, so the last status written is true.
				gateway.SetReferenceActivityStatus(referenceId, true);
			}
		}

		/// <summary>
		/// Base filter selects only hierarchy groups (HierarchyType not None); overrides should call base to keep it.
		/// </summary>
		protected virtual void BuildSelectGroupsQuery(SelectQueryBuilder groupsSelect)
		{
			groupsSelect.Where.AddTerm(_pgAlias, ParameterGroups.HierarchyType, "<>", 0);
		}
		#endregion

		#region Public properties
		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Visible only when a name was passed; the default null name hides the action.
		/// </summary>
		public override bool Visible => !string.IsNullOrEmpty(Name);

		public override string ActionComment => Texts.ActivateReferencesAction;
		#endregion
	}
}
