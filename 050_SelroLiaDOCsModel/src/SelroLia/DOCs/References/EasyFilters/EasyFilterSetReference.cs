/*
 * Reference of filter sets, with a lookup that finds the sets attached to a given reference group
 * and returns their usable filter entries. Find builds a server Filter on TargetReference and
 * ObjectList. GetEasyFilterObjects takes the first match and keeps only entries whose path
 * resolves. The reference is created either from a server connection by ReferenceId or from a
 * master group through Factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.EasyFilters
{
	public class EasyFilterSetReference : SpecialReference<EasyFilterSetObject>
	{
		public static readonly Guid ReferenceId = new Guid("165b6e04-3b90-4b47-9bda-d221b11b74fc");
		
		/// <summary>
		/// referenceGroup must not be null, since it is dereferenced at once. Returns an empty list
		/// for a group that is neither a reference nor a one-to-many table, or that has no
		/// ReferenceGroup. Otherwise it returns the sets whose TargetReference equals that
		/// reference's Guid and whose ObjectList matches the group's position inside it.
		/// </summary>
		public List<EasyFilterSetObject> Find(ParameterGroup referenceGroup)
		{
			if (!referenceGroup.IsReference && !referenceGroup.IsTableOneToMany)
				return new List<EasyFilterSetObject>();

			var targetReference = referenceGroup.ReferenceGroup;
			if (targetReference == null)
				return new List<EasyFilterSetObject>();

			var filter = new Filter(ParameterGroup.ReferenceInfo);


			var singleTerm = filter.Terms.AddTerm(ParameterGroup.OneToOneParameters.Find(EasyFilterSetObject.FieldKeys.TargetReference),
																	ComparisonOperator.Equal, targetReference.Guid);
			// For a nested group, ObjectList must hold the serialized path from the target
			// reference down to the group. For the reference itself, ObjectList must be empty.
			if (!referenceGroup.Equals(targetReference))
			{
				// Walks up MasterGroup links to the root and then reverses, so the list runs root
				// first. For root R, table T and group G, the list becomes R, T, G. Skip(1) drops
				// R, and the path started at targetReference gets T, then G.
				var groups = new List<ParameterGroup>();
				var group = referenceGroup;
				do
				{
					groups.Add(group);
					group = group.MasterGroup;
				}
				while (group != null);

				groups.Reverse();

				var path = new ReferencePath(targetReference);

				foreach (var g in groups.Skip(1))
					path.AddGroup(g);

				//путь к группе на основании текущей
				var groupTerm = filter.Terms.AddGroup(LogicalOperator.And);
				// Two conditions on ObjectList, built with the Boolean argument false and then
				// true, are placed in one group. The group is joined by And to the TargetReference
				// term.
				groupTerm.AddTerm(ParameterGroup.OneToOneParameters.Find(EasyFilterSetObject.FieldKeys.ObjectList),
								  ComparisonOperator.Equal, path.Serialize(ObjectSerializationMode.Guid, false));
				var alternativeTerm = groupTerm.AddTerm(ParameterGroup.OneToOneParameters.Find(EasyFilterSetObject.FieldKeys.ObjectList),
														ComparisonOperator.Equal, path.Serialize(ObjectSerializationMode.Guid, true));
				// Makes the two serializations alternatives, so a stored ObjectList in either form
				// matches.
				alternativeTerm.LogicalOperator = LogicalOperator.Or;
				
			}
			else
			{
				var nullTerm = filter.Terms.AddTerm(ParameterGroup.OneToOneParameters.Find(EasyFilterSetObject.FieldKeys.ObjectList),
																	ComparisonOperator.Equal, string.Empty);
				// Joins the empty-ObjectList condition to the TargetReference term with And.
				nullTerm.LogicalOperator = LogicalOperator.And;
			}

			// OfType drops any found object that is not an EasyFilterSetObject.
			return Find(filter).OfType<EasyFilterSetObject>().ToList();
		}

		/// <summary>
		/// Only the first matching set is used. Entries whose GetReferencePath returns null are
		/// left out, and no matching set gives an empty list.
		/// </summary>
		public List<EasyFilterObject> GetEasyFilterObjects(ParameterGroup referenceGroup)
		{
			var set = Find(referenceGroup).FirstOrDefault();

			if (set == null)
				return new List<EasyFilterObject>();

			var res = new List<EasyFilterObject>();
			foreach (EasyFilterObject easyFilter in set.EasyFilterObjects)
			{
				if (easyFilter.GetReferencePath() != null)
					res.Add(easyFilter);
			}

			return res;
		}

		/// <summary>
		/// Binds to the server reference identified by ReferenceId.
		/// </summary>
		public EasyFilterSetReference( ServerConnection connection ) : base( connection, ReferenceId )
		{
		}

		private EasyFilterSetReference( ParameterGroup masterGroup ) : base( masterGroup )
		{
		}

		public EasyFilterSetTypes Classes
		{
			get { return ( EasyFilterSetTypes )base.Classes; }
		}

		protected override EasyFilterSetObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			EasyFilterSetType typedClass = classObject as EasyFilterSetType;

			if ( typedClass == null )
				return null;

			var isEasyFilterSetObject = typedClass.IsEasyFilterSetObject;

			return new EasyFilterSetObject( this );
		}

		public class Factory : SpecialReferenceFactory<EasyFilterSetReference, EasyFilterSetTypes>
		{
			internal Factory()
			{
			}

			public override EasyFilterSetReference CreateReference( ParameterGroup masterGroup )
			{
				return new EasyFilterSetReference( masterGroup );
			}

			public override EasyFilterSetTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new EasyFilterSetTypes( masterGroup );
			}
		}
	}
}
