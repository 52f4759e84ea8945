/*
 * Moves link rows from one link group into another for a given reference group. Run loads all
 * three groups by GUID and returns quietly if any of them is missing. It then copies rows from the
 * source link into the target with an insert-select and deletes them from the source. Both
 * statements get the same filter from FillWhereTerm, so the rows deleted are the same rows that
 * were copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ChangeLinkAction : SetupAction
	{
		private Guid _referenceId;
		private Guid _fromLinkId;
		private Guid _toLinkId;
		/// <summary>
		/// Stays null when the constructor gets no classes. ToList takes a separate copy, so later
		/// changes to the caller's sequence have no effect.
		/// </summary>
		private readonly List<Guid> _forClasses;

		// forClasses - классы в которых должны быть данные, чтобы было сделано перемещение
		// Если не указывать, то переместятся все данные
		public ChangeLinkAction( Guid referenceId, Guid fromLinkId, Guid toLinkId, IEnumerable<Guid> forClasses = null )
		{
			_referenceId = referenceId;
			_fromLinkId = fromLinkId;
			_toLinkId = toLinkId;
			if( forClasses != null )
				_forClasses = forClasses.ToList();
		}

		protected override void Run( DatabaseSession session )
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway( Database, DefaultSession );
			ParameterGroup reference = parameterGroupsGateway.GetParameterGroup( _referenceId, false, false, true, true );
			ParameterGroup fromLink = parameterGroupsGateway.GetParameterGroup( _fromLinkId, false, false, true, true );
			ParameterGroup toLink = parameterGroupsGateway.GetParameterGroup( _toLinkId, false, false, true, true );

			if( reference == null || fromLink == null || toLink == null )
				return;

			// The insert must run before the delete, because reversing them would drop the rows
			// before they are copied.
			InsertSelectQueryBuilder insert = InsertSelectQueryBuilder.Create( fromLink, toLink, Database );
			FillWhereTerm( insert.Where, reference );
			insert.ExecuteNonQuery();

			DeleteQueryBuilder delete = DeleteQueryBuilder.Create( fromLink, Database );
			FillWhereTerm( delete.Where, reference );
			delete.ExecuteNonQuery();
		}

		/// <summary>
		/// Leaves the where block empty when the class list is null or empty, which moves every
		/// row. Otherwise it nests two queries: one for the class keys of the listed GUIDs, and one
		/// for the object ids of the reference group in those classes. It then restricts MasterID
		/// to those objects.
		/// </summary>
		private void FillWhereTerm( TermBlock where, ParameterGroup referenceGroup )
		{
			if( _forClasses == null || _forClasses.Count == 0 )
				return;

			SelectQueryBuilder classClause = SelectQueryBuilder
			   .Create( SystemTables.Classes, Database )
			   .AddField( Classes.PK )
			   .WithOneOfTerm( Classes.Guid, _forClasses );
			SelectQueryBuilder objectClause = SelectQueryBuilder
				.Create( referenceGroup, Database )
				.AddField( SystemFields.ObjectId )
				.WithOneOfTerm( SystemFields.ClassId, classClause );

			where.AddOneOfTerm( LinkSystemFields.MasterID, objectClause );
		}

		public override bool Visible
		{
			get
			{
				return false;
			}
		}

		public override string ActionComment
		{
			get
			{
				return String.Format( Strings.Texts.ChangeLinkAction, _referenceId.ToString() );
			}
		}
	}
}
