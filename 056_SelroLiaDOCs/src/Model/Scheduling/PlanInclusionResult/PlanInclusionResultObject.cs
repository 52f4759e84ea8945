/*
 * Models one node of a plan inclusion tree: a source object, its amounts, the rule that produced
 * it, and its parent and children within a single owning collection. Subclasses supply Include,
 * FillLinks, FillChildren and the XML hooks, and FillData runs FillLinks then FillChildren. A
 * root's TotalAmount is its own amount, while a child's TotalAmount is its SourceAmount times the
 * parent's TotalAmount. UpdateAmount recomputes these totals down the subtree. WriteXml and
 * ReadXml store the common fields as attributes, with objects as GetObjectKey strings, before
 * handing over to the subclass.
 */
using System;
using System.Collections.Generic;

using System.Xml;

using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.ProjectManagement;

using SelroLia.DOCs.References.InclusionRules;

using System.Globalization;

namespace SelroLia.DOCs.Model.Scheduling.PlanInclusionResult
{
	public abstract class PlanInclusionResultObject
	{
		/// <summary>
		/// Kept in step with Parent only by SetParent, which AddChild and AddChildren also go
		/// through.
		/// </summary>
		protected List<PlanInclusionResultObject> _children;

		/// <summary>
		/// Every node must belong to a collection, and ReadObject needs that collection's
		/// connection.
		/// </summary>
		protected PlanInclusionResultObject( PlanInclusionResultObjectCollection owner )
		{
			if( owner == null )
			{
				throw new ArgumentNullException( nameof( owner ) );
			}

			_children = new List<PlanInclusionResultObject>();
			Owner = owner;
		}

		protected PlanInclusionResultObject( PlanInclusionResultObjectCollection owner, ReferenceObject sourceObject, ComplexHierarchyLink hierarchyLink, double amount, PlanInclusionResultObject parent, InclusionRuleElement inclusionRule )
			: this( owner )
		{
			SourceObject = sourceObject;
			HierarchyLink = hierarchyLink;
			// A root has no multiplier, so SourceAmount is 1.0 and the given amount is its total.
			// A child scales by its parent: amount 2.5 under a parent with TotalAmount 4 gives
			// TotalAmount 10.
			if( parent == null )
			{
				SourceAmount = 1.0;
				TotalAmount = amount;
				ProduceAmount = amount;
			}
			else
			{
				SourceAmount = amount;
				TotalAmount = amount * parent.TotalAmount;
				ProduceAmount = amount * parent.ProduceAmount;
			}

			ManualAmount = false;
			if( inclusionRule != null )
			{
				RuleInclude = true;
				InclusionParagraphName = inclusionRule.Name;
				// RuleForElement stays null when the rule owner's master object is not an
				// InclusionRuleObject.
				RuleForElement = inclusionRule.Owner.MasterObject as InclusionRuleObject;
			}

			SetParent( parent );
		}

		protected PlanInclusionResultObject( PlanInclusionResultObjectCollection owner, ReferenceObject sourceObject, PlanInclusionResultObject parent, double sourceAmount, double totalAmount, string ruleName, InclusionRuleObject ruleOwner )
			: this( owner )
		{
			SourceObject = sourceObject;
			SourceAmount = sourceAmount;
			// Totals are taken as given rather than multiplied by the parent's, and the node is
			// marked included through the subclass's Include.
			TotalAmount = totalAmount;
			ProduceAmount = totalAmount;
			InclusionParagraphName = ruleName;
			RuleForElement = ruleOwner;

			Include = true;

			SetParent( parent );
		}

		public PlanInclusionResultObjectCollection Owner { get; private set; }

		public ReferenceObject SourceObject { get; private set; }

		protected ComplexHierarchyLink HierarchyLink { get; private set; }

		public ReferenceObject LinkedObject { get; set; }

		public double SourceAmount { get; protected set; }

		public double TotalAmount { get; protected set; }

		public virtual double ProduceAmount { get; set; }

		public bool ManualAmount { get; set; }

		public PlanInclusionResultObject Parent { get; private set; }

		public IEnumerable<PlanInclusionResultObject> Children
		{
			get
			{
				return _children;
			}
		}

		public abstract bool Include { get; set; }

		public void SetParent( PlanInclusionResultObject parent )
		{
			// The early return means re-adding an existing child never duplicates it in the list.
			if( Parent == parent )
			{
				return;
			}

			// Both nodes must share one owning collection, so links across collections are
			// refused.
			if( parent != null && parent.Owner != Owner )
			{
				throw new ArgumentException( Messages.CollectionsParentToChild );
			}

			// The node is detached from its old parent before joining the new one, keeping each
			// node in at most one children list.
			if( Parent != null && Parent._children.Contains( this ) )
			{
				Parent._children.Remove( this );
			}

			if( parent != null && !parent._children.Contains( this ) )
			{
				parent._children.Add( this );
			}

			Parent = parent;
		}

		public void AddChild( PlanInclusionResultObject child )
		{
			child.SetParent( this );
		}

		public void AddChildren( IEnumerable<PlanInclusionResultObject> children )
		{
			foreach( PlanInclusionResultObject child in children )
			{
				child.SetParent( this );
			}
		}

		public bool RuleInclude { get; set; }

		public string InclusionParagraphName { get; set; }

		public InclusionRuleObject RuleForElement { get; set; }

		protected abstract void FillLinks();

		protected abstract void FillChildren();

		public void FillData()
		{
			FillLinks();
			FillChildren();
		}

		public void UpdateAmount( double value )
		{
			if( value < 0 )
			{
				throw new ArgumentOutOfRangeException( Messages.AmountMustBeNonNegative );
			}

			// A child's own amount is its SourceAmount multiplier, while a root's is its
			// TotalAmount, matching the constructor.
			if( Parent != null )
			{
				SourceAmount = value;
			}
			else
			{
				TotalAmount = value;
			}

			// Walks the subtree breadth first, so each parent's total is recomputed before its
			// children read it. Example: a root changed from 3 to 5, with a child of SourceAmount
			// 2, moves the child's total from 6 to 10.
			Queue<PlanInclusionResultObject> nodes = new Queue<PlanInclusionResultObject>();
			nodes.Enqueue( this );
			do
			{
				PlanInclusionResultObject currentChild = nodes.Dequeue();
				currentChild.RecalculateTotalAmount();
				foreach (PlanInclusionResultObject ChildNode in currentChild.Children)
				{
					if (ChildNode != null)
						nodes.Enqueue(ChildNode);
				}
			}
			while (nodes.Count > 0);

		}

		private void RecalculateTotalAmount()
		{
			if( Parent != null )
			{
				TotalAmount = SourceAmount * Parent.TotalAmount;
			}

			// ProduceAmount is left untouched, so any node whose ProduceAmount now differs from
			// its total is flagged ManualAmount. This method never clears the flag.
			if( ProduceAmount != TotalAmount && !ManualAmount )
			{
				ManualAmount = true;
			}
		}

		protected abstract void XmlRead( XmlReader reader );

		protected abstract void XmlWrite( XmlWriter writer );

		public void ReadXml( XmlReader reader )
		{
			// Missing attributes read as false, 0.0, empty text or a null object, and an object
			// key that no longer resolves also reads as null.
			Include = ReadBoolean( reader.GetAttribute( "Include" ) );
			SourceObject = ReadObject( reader.GetAttribute( "SourceObject" ) );
			LinkedObject = ReadObject( reader.GetAttribute( "LinkedObject" ) );

			SourceAmount = ReadDouble( reader.GetAttribute( "SourceAmount" ) );
			TotalAmount = ReadDouble( reader.GetAttribute( "TotalAmount" ) );
			ProduceAmount = ReadDouble( reader.GetAttribute( "ProduceAmount" ) );
			ManualAmount = ReadBoolean( reader.GetAttribute( "ManualAmount" ) );

			RuleInclude = ReadBoolean( reader.GetAttribute( "RuleInclude" ) );
			InclusionParagraphName = ReadString( reader.GetAttribute( "RuleName" ) );

			RuleForElement = ReadObject( reader.GetAttribute( "RuleForElement" ) ) as InclusionRuleObject;

			// The subclass reads its own attributes after the common ones, then FillLinks rebuilds
			// the links. FillChildren is not run here, because the collection restores children
			// from ParentId.
			XmlRead( reader );

			FillLinks();
		}

		public void WriteXml( XmlWriter writer )
		{
			writer.WriteAttributeString( "Include", WriteBoolean( Include ) );
			writer.WriteAttributeString( "SourceObject", WriteObject( SourceObject ) );
			writer.WriteAttributeString( "LinkedObject", WriteObject( LinkedObject ) );

			writer.WriteAttributeString( "SourceAmount", WriteDouble( SourceAmount ) );
			writer.WriteAttributeString( "TotalAmount", WriteDouble( TotalAmount ) );
			writer.WriteAttributeString( "ProduceAmount", WriteDouble( ProduceAmount ) );
			writer.WriteAttributeString( "ManualAmount", WriteBoolean( ManualAmount ) );

			writer.WriteAttributeString( "RuleInclude", WriteBoolean( RuleInclude ) );
			writer.WriteAttributeString( "RuleName", InclusionParagraphName );

			writer.WriteAttributeString( "RuleForElement", WriteObject( RuleForElement ) );

			XmlWrite( writer );
		}

		protected string WriteDouble( double value )
		{
			// The invariant culture fixes the decimal separator, so ReadDouble parses the value
			// back on any locale.
			return Convert.ToString( value, CultureInfo.InvariantCulture );
		}

		protected string WriteObject( ReferenceObject value )
		{
			return PlanInclusionResultHelper.GetObjectKey( value );
		}

		protected string WriteBoolean( bool value )
		{
			return value.ToString();
		}

		protected ReferenceObject ReadObject( string value )
		{
			if( string.IsNullOrEmpty( value ) )
			{
				return null;
			}

			return PlanInclusionResultHelper.GetObject( value, Owner.DataProvider.Connection );
		}

		protected double ReadDouble( string value )
		{
			if( string.IsNullOrEmpty( value ) )
			{
				return 0.0;
			}

			return Convert.ToDouble( value, CultureInfo.InvariantCulture );
		}

		protected bool ReadBoolean( string value )
		{
			// Only the exact text WriteBoolean produces for true reads as true, so a missing or
			// differently cased value is false.
			return value == true.ToString();
		}

		protected string ReadString( string value )
		{
			if( !string.IsNullOrEmpty( value ) )
			{
				return value;
			}

			return string.Empty;
		}
	}
}
