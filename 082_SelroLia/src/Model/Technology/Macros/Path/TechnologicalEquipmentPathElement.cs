/*
 * Identifies one equipment item of a process, operation or step by its system order number, as one
 * element of a structure path. An element is either built from an existing item or rebuilt from
 * text through the registered PathType and Parse, so Serialize and Parse must agree on the format.
 * GetValue resolves the element against the parent value produced by the previous path element.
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
	public sealed class TechnologicalEquipmentPathElement : PathElement
	{
		public TechnologicalEquipmentPathElement( ITechnologicalEquipmentParametersProvider equipment )
		{
			if( equipment == null )
				throw new ArgumentNullException("equipment");

			// Taken from the item's system fields, the same field GetValue compares, so an element
			// built from an item finds that item again as long as its order is unchanged.
			this.Order = equipment.AsReferenceObject().SystemFields.Order.Value;
		}

		private TechnologicalEquipmentPathElement( int order)
		{
			Order = order;
		}

		public int Order { get; }

		public override DefaultSupportedType DefaultType { get { return DefaultSupportedType.String; } }
		public override Type Type { get { return TechnologicalAccessorTypes.DefaultTechnologicalEquipmentType; } }

		protected override string Serialize()
		{
			// Writes the key, a space and the order, so order 3 gives "TechnologicalEquipment: 3".
			return string.Format( "{0} {1}", _key, this.Order );
		}
		protected override string GetDisplayName()
		{
			return string.Format("{0}: {1}", "Оснащение", this.Order);
		}

		private static PathElement Parse( string[] parts )
		{
			if(parts.Length < 2 || String.IsNullOrEmpty(parts[1]))
				return null;
			// Parse returns null for a non-numeric or non-positive order such as "x", "0" or "-2",
			// so only orders of 1 and above are rebuilt.
			if(!Int32.TryParse(parts[1], out int result) || result <= 0)
				return null;

			return new TechnologicalEquipmentPathElement(result);
		}
		public override ObjectValue GetValue( StructurePathContext context )
		{
			if( context.ParentValue.IsObject )
			{
				ReferenceObject item = ((ReferenceObjectValue)context.ParentValue).Object;

				System.Collections.Generic.IEnumerable<ITechnologicalEquipmentParametersProvider> equipments;

				var proc = item as ITechnologicalProcessParametersProvider;
				if (proc != null)
					equipments = proc.Equipments;
				else
				{
					var oper = item as ITechnologicalOperationParametersProvider;
					if (oper != null)
						equipments = oper.Equipments;
					else
					{
						var step = item as ITechnologicalStepParametersProvider;
						if (step != null)
							equipments = step.Equipments;
						else
							return ObjectValue.Null;
					}
				}

				// If several items share an order, only the first one in the list is returned.
				// With no match, the method falls through to ObjectValue.Null below.
				var eq = equipments.FirstOrDefault(q => q.AsReferenceObject().SystemFields.Order.Value == this.Order);
				
				if( eq != null )
					return new ReferenceObjectValue((ReferenceObject)eq);
			}

			return ObjectValue.Null;
		}
		
		public override bool IsEqual( PathElement pathElement )
		{
			TechnologicalEquipmentPathElement parameter = pathElement as TechnologicalEquipmentPathElement;
			return parameter != null && this.Order == parameter.Order;
		}

		private const string _key = "TechnologicalEquipment:";
		public static readonly RegisterPathType PathType = new RegisterPathType( _key, Parse );
	}
}
