/*
 * Vertex adapter for structured operations that takes the duration from piece time and its unit.
 * Both members cast the wrapped object, so any other object type throws InvalidCastException on
 * first use.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.TechnologyDependencies
{
	internal class SupportDependenciesOperationAdapter : SupportDependenciesAdapterBase
	{
		private readonly ReferenceObject _referenceObject;

		public SupportDependenciesOperationAdapter(ReferenceObject referenceObject)
			: base(referenceObject)
		{
			_referenceObject = referenceObject;
		}

		public override Unit GetUnit() => ((StructuredTechnologicalOperation)_referenceObject).PieceTimeUnit;
		
		public override double GetProductionUnitTime() => ((StructuredTechnologicalOperation)_referenceObject).PieceTime.GetDouble();
	}
}
