/*
 * Vertex adapter for workshop steps: the duration comes from a fixed parameter and is always
 * treated as hours, so the base class's minute conversion turns it from hours into minutes.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;

namespace SelroLia.Model.Technology.TechnologyDependencies
{
	internal class SupportDependenciesWorkshopStepAdapter : SupportDependenciesAdapterBase
	{
		private static readonly Guid HourReferenceObjectGuid= new Guid("61b6b39c-5248-44c7-bfc4-c189c6708009");
		private static readonly Guid DurationParameterGuid = new Guid("66536b01-dabb-418c-830c-1d396c1d1b24");

		private readonly ReferenceObject _referenceObject;

		public SupportDependenciesWorkshopStepAdapter(ReferenceObject referenceObject)
			: base(referenceObject)
		{
			_referenceObject = referenceObject;
		}

		public override Unit GetUnit()
		{
			// The hour unit is looked up on each call rather than cached.
			return _referenceObject.Reference.Connection.References.Units.Find(HourReferenceObjectGuid);
		}

		public override double GetProductionUnitTime()
		{
			return _referenceObject.ParameterValues[DurationParameterGuid].GetDouble();
		}
	}
}
