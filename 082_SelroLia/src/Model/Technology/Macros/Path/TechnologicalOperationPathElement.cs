/*
 * Identifies one operation of a process by its order text, as one element of a structure path. The
 * public constructor copies the operation's Order, Parse rebuilds an element from serialized text
 * through the registered PathType, and GetValue finds the matching operation under a process
 * parent.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.Path;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.Model.Technology.Macros.Path
{
	public sealed class TechnologicalOperationPathElement : PathElement
	{
		public TechnologicalOperationPathElement( ITechnologicalOperationParametersProvider operation )
		{
			if( operation == null )
				throw new ArgumentNullException("operation");

			// Order is a string here, unlike the numeric system order used by the equipment and
			// material elements.
			this.Order = operation.Order;
		}

		private TechnologicalOperationPathElement( string order)
		{
			Order = order;
		}

		public string Order { get; }

		public override DefaultSupportedType DefaultType { get { return DefaultSupportedType.String; } }
		public override Type Type { get { return TechnologicalAccessorTypes.DefaultTechnologicalOperationType; } }

		protected override string Serialize()
		{
			return _key + " " + this.Order;
		}
		protected override string GetDisplayName()
		{
			return string.Format("{0}: {1}", "Операция", this.Order);
		}

		private static PathElement Parse( string[] parts )
		{
			if(parts.Length < 2 || String.IsNullOrEmpty(parts[1]))
				return null;
			
			// Any non-empty text is accepted as the order; no numeric check is applied.
			return new TechnologicalOperationPathElement(parts[1]);
		}
		public override ObjectValue GetValue( StructurePathContext context )
		{
			if( context.ParentValue.IsObject )
			{
				ReferenceObject item = ((ReferenceObjectValue)context.ParentValue).Object;

				// Operations are looked up only under a process parent. An operation or step
				// parent yields Null.
				if( !(item is ITechnologicalProcessParametersProvider proc))
					return ObjectValue.Null;
				
				// String equality is exact and ordinal, so a path holding "05" does not match an
				// operation whose order is "5". When several operations match, the first one wins.
				var op = proc.Operations.FirstOrDefault(q => q.Order == this.Order);

				if( op != null )
					return new ReferenceObjectValue((ReferenceObject)op);
			}

			return ObjectValue.Null;
		}
		
		public override bool IsEqual( PathElement pathElement )
		{
			TechnologicalOperationPathElement parameter = pathElement as TechnologicalOperationPathElement;
			return parameter != null && this.Order == parameter.Order;
		}

		private const string _key = "TechnologicalOperation:";
		public static readonly RegisterPathType PathType = new RegisterPathType("TechnologicalOperation:", Parse);
	}
}
