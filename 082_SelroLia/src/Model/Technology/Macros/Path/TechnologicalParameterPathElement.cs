/*
 * Identifies one technological parameter by its name, as one element of a structure path. The
 * public constructor takes the name of an existing parameter, Parse rebuilds an element from
 * serialized text through the registered PathType, and GetValue searches the parameters of a
 * process or step parent for that name. Two elements are equal when their names are equal.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.Path;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.Model.Technology.Macros.Path
{
	public sealed class TechnologicalParameterPathElement : PathElement
	{
		public TechnologicalParameterPathElement( ITechnologicalParameterParametersProvider parameter )
		{
			if( parameter == null )
				throw new ArgumentNullException("parameter");

			this.ParameterName = parameter.Name;
		}

		private TechnologicalParameterPathElement( string name)
		{
			ParameterName = name;
		}

		public string ParameterName { get; }
		
		public override DefaultSupportedType DefaultType { get { return DefaultSupportedType.String; } }
		public override Type Type { get { return TechnologicalAccessorTypes.DefaultTechnologicalParameterType; } }

		protected override string Serialize()
		{
			// Writes the key, a space and the name, so a parameter named "L" gives
			// "TechnologicalParameter: L".
			return _key + " " + this.ParameterName;
		}
		protected override string GetDisplayName()
		{
			return  string.Format("{0}: {1}", "Параметр", this.ParameterName);
		}

		private static PathElement Parse( string[] parts )
		{
			if(parts.Length < 2 || String.IsNullOrEmpty(parts[1]))
				return null;

			// Any non-empty text is taken as the name; no trimming or validation is applied.
			return new TechnologicalParameterPathElement(parts[1]);
		}
		public override ObjectValue GetValue( StructurePathContext context )
		{
			if( context.ParentValue.IsObject )
			{
				ReferenceObject item = ((ReferenceObjectValue)context.ParentValue).Object;

				System.Collections.Generic.IEnumerable<ITechnologicalParameterParametersProvider> params_;

				var proc = item as ITechnologicalProcessParametersProvider;
				if (proc != null)
					params_ = proc.Parameters;
				else
				{
					// Operations are not checked here, so an operation parent yields Null, even
					// though the equipment and material elements do search operations.
					var step = item as ITechnologicalStepParametersProvider;
					if (step != null)
						params_ = step.Parameters;
					else
						return ObjectValue.Null;
				}
				
				// Name comparison is ordinal and case-sensitive, so "L" and "l" are different
				// parameters. When names are duplicated, only the first match is returned.
				var sParam = params_.FirstOrDefault(q => q.Name == this.ParameterName);

				if( sParam != null )
					return new ReferenceObjectValue((ReferenceObject)sParam);
			}

			return ObjectValue.Null;
		}
		
		public override bool IsEqual( PathElement pathElement )
		{
			TechnologicalParameterPathElement parameter = pathElement as TechnologicalParameterPathElement;
			return parameter != null && this.ParameterName == parameter.ParameterName;
		}

		private const string _key = "TechnologicalParameter:";
		public static readonly RegisterPathType PathType = new RegisterPathType("TechnologicalParameter:", Parse);
	}
}
