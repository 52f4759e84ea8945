/*
 * Identifies one material of a process, operation or step by its system order number, as one
 * element of a structure path. The public constructor captures the order of an existing material,
 * while the registered PathType rebuilds an element from text through Parse, so Parse must be able
 * to read the format that Serialize writes. GetValue looks the material up under the parent value.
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
	public sealed class TechnologicalMaterialPathElement : PathElement
	{
		public TechnologicalMaterialPathElement( ITechnologicalMaterialParametersProvider material )
		{
			if( material == null )
				throw new ArgumentNullException("material");

			// Uses the system order field, which is also what GetValue compares, so a material
			// found once is found again while its order does not change.
			this.Order = material.AsReferenceObject().SystemFields.Order.Value;
		}

		private TechnologicalMaterialPathElement( int order)
		{
			Order = order;
		}

		public int Order { get; }

		public override DefaultSupportedType DefaultType { get { return DefaultSupportedType.String; } }
		public override Type Type { get { return TechnologicalAccessorTypes.DefaultTechnologicalMaterialType; } }

		protected override string Serialize()
		{
			return string.Format( "{0} {1}", _key, this.Order );
		}
		protected override string GetDisplayName()
		{
			return string.Format("{0}: {1}", "Материал", this.Order);
		}

		private static PathElement Parse( string[] parts )
		{
			if(parts.Length < 2 || String.IsNullOrEmpty(parts[1]))
				return null;
			// A failed TryParse or a value of 0 or below returns null. For example, "2" is
			// accepted, but "0" and "-1" are not.
			if(!Int32.TryParse(parts[1], out int result) || result <= 0)
				return null;

			return new TechnologicalMaterialPathElement(result);
		}
		public override ObjectValue GetValue( StructurePathContext context )
		{
			if( context.ParentValue.IsObject )
			{
				ReferenceObject item = ((ReferenceObjectValue)context.ParentValue).Object;

				System.Collections.Generic.IEnumerable<ITechnologicalMaterialParametersProvider> materials;

				// The parent is tested as a process first, then as an operation, then as a step.
				// Any other parent type yields Null without a lookup.
				var proc = item as ITechnologicalProcessParametersProvider;
				if (proc != null)
					materials = proc.Materials;
				else
				{
					var oper = item as ITechnologicalOperationParametersProvider;
					if (oper != null)
						materials = oper.Materials;
					else
					{
						var step = item as ITechnologicalStepParametersProvider;
						if (step != null)
							materials = step.Materials;
						else
							return ObjectValue.Null;
					}
				}

				var mtrl = materials.FirstOrDefault(q => q.AsReferenceObject().SystemFields.Order.Value == this.Order);
				
				if( mtrl != null )
					return new ReferenceObjectValue((ReferenceObject)mtrl);
			}

			return ObjectValue.Null;
		}
		
		public override bool IsEqual( PathElement pathElement )
		{
			TechnologicalMaterialPathElement parameter = pathElement as TechnologicalMaterialPathElement;
			return parameter != null && this.Order == parameter.Order;
		}

		private const string _key = "TechnologicalMaterial:";
		/// <summary>
		/// Pairs the prefix that Serialize writes with Parse, so both must keep the same key text.
		/// </summary>
		public static readonly RegisterPathType PathType = new RegisterPathType("TechnologicalMaterial:", Parse);
	}
}
