/*
 * Reads a reference group's desktop objects as a list, using load settings that DesktopGateway
 * builds for that group. The main WHERE clause is limited to the configured object states and
 * optional access terms. DesktopGateway then reshapes the query for the given client view ids.
 */
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	public class DesktopReader : ListReader
	{
		private readonly ParameterGroup _referenceGroup;
		private readonly int[] _clientViewIDs;

		public DesktopReader(
			ParameterGroup referenceGroup,
			int[] clientViewIDs,
			SessionContext sessionContext)
			: base(
				referenceGroup.Key.Id,
				DesktopGateway.CreateDesktopLoadSettings(referenceGroup, sessionContext.SessionData),
				sessionContext)
		{
			_referenceGroup = referenceGroup;
			_clientViewIDs = clientViewIDs;
		}

		#region overrides

		/// <summary>
		/// Returns true so the base reader's own desktop terms are skipped; here the desktop
		/// restriction comes from DesktopObjectsQueryModifier.
		/// </summary>
		internal override bool IgnoreDesktopTerms => true;

		protected override void AddMainTerms(ParameterGroup mainGroup, string tableAlias, SelectQueryBuilder rootQuery,
			TermBlock where, bool addAccessTerms)
		{
			// A null or empty state list adds no state restriction. The states are cast to int to
			// build the IN list.
			if (!Settings.States.IsNullOrEmpty())
			{
				int[] states = Settings.States.Select(s => (int)s).ToArray();
				where.AddOneOfTerm(tableAlias, SystemFields.ObjectState, states);
			}

			if (addAccessTerms)
				AddAccessTerms(mainGroup, tableAlias, rootQuery, where, false);
		}

		protected override void OnAddingQueryTerms(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups, bool isSearchQuery = false)
		{
			// Uses only the query, the client view ids and the reference group passed to the
			// constructor; the other arguments are ignored.
			DesktopGateway.DesktopObjectsQueryModifier(query, _clientViewIDs, _referenceGroup);
		}

		#endregion
	}
}
