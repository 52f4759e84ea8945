/*
 * Identifies one step of an operation by its order text, as one element of a structure path. An
 * element comes either from an existing step through the public constructor or from serialized
 * text through Parse and the registered PathType. GetValue resolves the element against an
 * operation parent.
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
	public sealed class TechnologicalStepPathElement : PathElement
	{
		public TechnologicalStepPathElement( ITechnologicalStepParametersProvider step )
		{
			if( step == null )
				throw new ArgumentNullException("step");

			// The step's Order is a string and is compared as text in both GetValue and IsEqual.
			this.Order = step.Order;
		}

		private TechnologicalStepPathElement( string order)
		{
			Order = order;
		}

		public string Order { get; }

		public override DefaultSupportedType DefaultType { get { return DefaultSupportedType.String; } }
		public override Type Type { get { return TechnologicalAccessorTypes.DefaultTechnologicalStepType; } }

		protected override string Serialize()
		{
			return _key + " " + this.Order;
		}
		protected override string GetDisplayName()
		{
			return string.Format("{0}: {1}", "Переход", this.Order);
		}

		private static PathElement Parse( string[] parts )
		{
			if(parts.Length < 2 || String.IsNullOrEmpty(parts[1]))
				return null;

			return new TechnologicalStepPathElement(parts[1]);
		}
		public override ObjectValue GetValue( StructurePathContext context )
		{
			if( context.ParentValue.IsObject )
			{
				ReferenceObject item = ((ReferenceObjectValue)context.ParentValue).Object;
				// Steps are looked up only under an operation. A process or step parent yields
				// Null.
				if( !( item is ITechnologicalOperationParametersProvider oper ) )
					return ObjectValue.Null;
				
				// Matches the order text exactly and ordinally, so "010" does not match "10". When
				// several steps match, the first one wins.
				var op = oper.Steps.FirstOrDefault(q => q.Order == this.Order);

				if( op != null )
					return new ReferenceObjectValue((ReferenceObject)op);
			}

			return ObjectValue.Null;
		}
		
		public override bool IsEqual( PathElement pathElement )
		{
			TechnologicalStepPathElement parameter = pathElement as TechnologicalStepPathElement;
			// Two step elements are equal when their order texts match, whichever operation they
			// were resolved under.
			return parameter != null && this.Order == parameter.Order;
		}

		private const string _key = "TechnologicalStep:";
		public static readonly RegisterPathType PathType = new RegisterPathType("TechnologicalStep:", Parse);
	}
}
