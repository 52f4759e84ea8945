/*
 * Keeps a forest of plan inclusion result objects, holding every node in one flat list alongside a
 * separate list of roots. GenerateBranch builds a tree for a source object after letting the
 * optional SelectRule callback pick an inclusion rule id. GetRuleObject then honours that id, so
 * the selected id is shared state that only has meaning during one generation. Branches and single
 * nodes can be detached again. The whole forest round-trips through XML, where parent links are
 * written as numeric ids and rebuilt only after every element has been read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using SelroLia.DOCs.Model.Configuration;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

using SelroLia.DOCs.References.InclusionRules;
using SelroLia.DOCs.References.ManufacturePositions;

namespace SelroLia.DOCs.Model.Scheduling.PlanInclusionResult
{
	public class PlanInclusionResultObjectCollection : IEnumerable<PlanInclusionResultObject>
	{
		/// <summary>
		/// Flat list of every node in insertion order; enumeration and serialization both follow
		/// this order.
		/// </summary>
		private List<PlanInclusionResultObject> _collection;

		private List<PlanInclusionResultObject> _rootObjects;

		/// <summary>
		/// 0 means no explicit choice, so the first matching rule is used; a negative value from
		/// SelectRule aborts generation.
		/// </summary>
		private int _selectedRuleId;

		public PlanInclusionResultObjectCollection( PlanInclusionResultDataProvider dataProvider )
		{
			if( dataProvider == null )
			{
				throw new ArgumentNullException( nameof( dataProvider ) );
			}

			DataProvider = dataProvider;
			_collection = new List<PlanInclusionResultObject>();
			_rootObjects = new List<PlanInclusionResultObject>();
			_selectedRuleId = 0;
		}

		public PlanInclusionResultDataProvider DataProvider { get; private set; }

		public IEnumerable<PlanInclusionResultObject> RootObjects
		{
			get
			{
				return _rootObjects;
			}
		}

		/// <summary>
		/// Invoked only when more than one rule matches, with the candidate rule ids; returning 0
		/// keeps the default first rule and a negative value cancels GenerateBranch.
		/// </summary>
		public Func<IEnumerable<int>, int> SelectRule;

		public bool GenerateBranch( ReferenceObject sourceObject, double amount, PlanPositionInclusionResultObject parent = null )
		{
			if( sourceObject == null )
			{
				return false;
			}

			PlanPositionInclusionResultObject root = new PlanPositionInclusionResultObject( this, sourceObject, null, amount, parent, null );
			if( parent == null )
			{
				_rootObjects.Add( root );
			}

			SelectRuleId( sourceObject );
			// The root is already built and, when it has no parent, already added to the roots;
			// it is taken out of the roots again when generation aborts here.
			if( _selectedRuleId < 0 )
			{
				_rootObjects.Remove( root );
				return false;
			}

			CreateBranch( root );

			// чтобы по умолчанию выбирался первый, сбрасываем выбор
			_selectedRuleId = 0;

			return true;
		}

		/// <summary>
		/// Calls FillData on each node before descending into its children, adding nodes in
		/// preorder: root, child A, A's child, then child B.
		/// </summary>
		private void CreateBranch( PlanInclusionResultObject inclusionResultObject )
		{
			inclusionResultObject.FillData();
			_collection.Add( inclusionResultObject );

			foreach( var child in inclusionResultObject.Children )
			{
				CreateBranch( child );
			}
		}

		/// <summary>
		/// Collects the node and all its descendants, then unparents each of them and drops each
		/// from both lists, not just the top node.
		/// </summary>
		public void RemoveBranch( PlanInclusionResultObject inclusionResultObject )
		{
			List<PlanInclusionResultObject> descendants = new List<PlanInclusionResultObject>();
			GetDescendants( inclusionResultObject, descendants );

			descendants.ForEach( d =>
			{
				d.SetParent( null );
				_rootObjects.Remove( d );
				_collection.Remove( d );
			} );
		}

		private void GetDescendants( PlanInclusionResultObject inclusionResultObject, List<PlanInclusionResultObject> descendants )
		{
			descendants.Add( inclusionResultObject );

			foreach( var child in inclusionResultObject.Children )
			{
				GetDescendants( child, descendants );
			}
		}

		public void RemoveObject( PlanInclusionResultObject inclusionResultObject )
		{
			// Iterates over a copy because each child is detached inside the loop; the promoted
			// children stay in the flat list and keep their own subtrees.
			foreach( var child in inclusionResultObject.Children.ToList() )
			{
				child.SetParent( null );
				_rootObjects.Add( child );
			}

			inclusionResultObject.SetParent( null );
			_rootObjects.Remove( inclusionResultObject );
			_collection.Remove( inclusionResultObject );
		}

		public PositionInclusionRuleObject GetRuleObject( ReferenceObject sourceObject )
		{
			PositionInclusionRuleObject ruleObject = null;

			var rules = DataProvider.InclusionRulesReference.FindRules( sourceObject, Guid.Empty, DataProvider.PositionInclusionRuleClass ).OfType<PositionInclusionRuleObject>();
			// If the chosen id matches no current rule, this falls back to the first rule; the
			// result is null when no rules match at all.
			if( _selectedRuleId != 0 )
			{
				ruleObject = rules.FirstOrDefault( r => r.SystemFields.Id == _selectedRuleId );
			}

			if( ruleObject == null )
			{
				ruleObject = rules.FirstOrDefault();
			}

			return ruleObject;
		}

		private void SelectRuleId( ReferenceObject sourceObject )
		{
			_selectedRuleId = 0;

			if( SelectRule == null )
			{
				return;
			}

			var rules = DataProvider.InclusionRulesReference.FindRules( sourceObject, Guid.Empty, DataProvider.PositionInclusionRuleClass );
			// With zero or one matching rule the callback is not asked and the id stays 0.
			if( rules.Count() > 1 )
			{
				_selectedRuleId = SelectRule( rules.Select( r => r.SystemFields.Id ) );
			}
		}

		public string Serialize()
		{
			// An empty collection serializes to an empty string, which Deserialize reads back as
			// an empty collection.
			if( _collection.Count == 0 )
			{
				return string.Empty;
			}

			StringBuilder sb = new StringBuilder();
			using( XmlSerializerManager.WriterContext context = XmlSerializerManager.Write( sb, DataProvider.Connection ) )
			{
				XmlWriter writer = context.Writer;

				Dictionary<PlanInclusionResultObject, int> objectDictionary = new Dictionary<PlanInclusionResultObject, int>();
				int id = 1;
				// The pre-increment makes ids start at 2, so three objects get 2, 3 and 4; 0 stays
				// free to mark roots in ParentId.
				_collection.ForEach( o => objectDictionary[o] = ++id );

				writer.WriteStartElement( "PlanInclusionResultObjects" );

				// All position results are written before all resource results, each group in
				// flat-list order; objects of any other type are not written.
				var positionCollection = _collection.Where( o => o is PlanPositionInclusionResultObject );
				Write( writer, "PositionInclusionResult", positionCollection, objectDictionary );

				var planResourceCollection = _collection.Where( o => o is PlanResourceInclusionResultObject );
				Write( writer, "ResourceInclusionResult", planResourceCollection, objectDictionary );

				writer.WriteEndElement();
			}

			return sb.ToString();
		}

		public void Deserialize( string xml )
		{
			// Existing state is cleared first, so a blank or whitespace string leaves the
			// collection empty.
			_collection.Clear();
			_rootObjects.Clear();

			if( string.IsNullOrWhiteSpace( xml ) )
			{
				return;
			}

			Dictionary<int, PlanInclusionResultObject> objectDictionary = new Dictionary<int, PlanInclusionResultObject>();
			Dictionary<int, int> objectParentDictionary = new Dictionary<int, int>();

			using( StringReader sr = new StringReader( xml ) )
			{
				using( var context = XmlSerializerManager.Read( sr, ServerGateway.Connection ) )
				{
					XmlReader reader = context.Reader;
					while( reader.Read() )
					{
						if( reader.IsStartElement() )
						{
							switch( reader.Name )
							{
								case "PositionInclusionResult":
									{
										var obj = new PlanPositionInclusionResultObject( this );
										Read( reader, obj, objectDictionary, objectParentDictionary );
									}
									break;

								case "ResourceInclusionResult":
									{
										var obj = new PlanResourceInclusionResultObject( this );
										Read( reader, obj, objectDictionary, objectParentDictionary );
									}
									break;
							}
						}
					}
				}
			}


			// Links are resolved only after the whole document is read, so a child element may
			// appear before its parent. A ParentId with no matching Id makes the dictionary lookup
			// throw KeyNotFoundException.
			foreach( var item in objectParentDictionary )
			{
				var inclusionResultObject = objectDictionary[item.Key];
				var parentInclusionResultObject = item.Value == 0 ? null : objectDictionary[item.Value];
				if( parentInclusionResultObject != null )
				{
					inclusionResultObject.SetParent( parentInclusionResultObject );
				}
				else
				{
					_rootObjects.Add( inclusionResultObject );
				}
			}
		}

		private void Write( XmlWriter writer, string name, IEnumerable<PlanInclusionResultObject> collection, Dictionary<PlanInclusionResultObject, int> objectDictionary )
		{
			foreach( var planObject in collection )
			{
				writer.WriteStartElement( name );

				int id = objectDictionary[planObject];
				// A parent that is not in the flat list has no id here, and the lookup throws.
				int parentId = planObject.Parent == null ? 0 : objectDictionary[planObject.Parent];
				writer.WriteAttributeString( "Id", Convert.ToString( id, CultureInfo.InvariantCulture ) );
				writer.WriteAttributeString( "ParentId", Convert.ToString( parentId, CultureInfo.InvariantCulture ) );

				planObject.WriteXml( writer );

				writer.WriteEndElement();
			}
		}

		private void Read( XmlReader reader, PlanInclusionResultObject inclusionResultObject, Dictionary<int, PlanInclusionResultObject> objectDictionary, Dictionary<int, int> objectParentDictionary )
		{
			int id = 0;
			int parentId = 0;

			// A missing or non-numeric Id becomes 0, and a missing ParentId becomes 0, so the node
			// is treated as a root. A duplicate id overwrites the earlier entries in both
			// dictionaries, but every object is still added to the flat list.
			if( Int32.TryParse( reader.GetAttribute( "Id" ), out int value ) )
			{
				id = value;
			}

			if( Int32.TryParse( reader.GetAttribute( "ParentId" ), out value ) )
			{
				parentId = value;
			}

			objectDictionary[id] = inclusionResultObject;
			objectParentDictionary[id] = parentId;

			inclusionResultObject.ReadXml( reader );

			_collection.Add( inclusionResultObject );
		}

		#region IEnumerable
		/// <summary>
		/// Both enumerators walk the flat list, not only the roots.
		/// </summary>
		IEnumerator<PlanInclusionResultObject> IEnumerable<PlanInclusionResultObject>.GetEnumerator()
		{
			return _collection.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _collection.GetEnumerator();
		}
		#endregion
	}
}
