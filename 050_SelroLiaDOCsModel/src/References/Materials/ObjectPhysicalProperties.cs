/*
 * Exposes a material's physical properties by reading them from a wrapped reference object rather
 * than storing copies. Each concrete subclass supplies the parameter Guids for its own kind of
 * object. Every getter looks up the parameter under its Guid and casts the value to int or double.
 * Nothing is cached, so each read reflects the source object's current parameter values.
 */
using System;

namespace SelroLia.DOCs.Model.References.Materials
{
	public abstract class ObjectPhysicalProperties : IPhysicalProperties
	{
		#region Private fields

		/// <summary>
		/// The object all property values come from; it is set once in the constructor and never
		/// replaced.
		/// </summary>
		private ReferenceObject _sourceObject;

		#endregion Private fields

		protected ObjectPhysicalProperties(ReferenceObject source)
		{
			_sourceObject = source;
		}

		/// <summary>
		/// Each Guid below selects one parameter of the source object, so a subclass must return
		/// the Guid under which its object class stores that quantity.
		/// </summary>
		protected abstract Guid TypeGuid { get; }
		protected abstract Guid DensityGuid { get; }
		protected abstract Guid StressGuid { get; }
		protected abstract Guid CompressionLimitGuid { get; }
		protected abstract Guid YieldStrengthGuid { get; }
		protected abstract Guid SpecificHeatGuid { get; }
		protected abstract Guid ElasticityGuid { get; }
		protected abstract Guid PuassonGuid { get; }
		protected abstract Guid ShearGuid { get; }
		protected abstract Guid ExpansionGuid { get; }
		protected abstract Guid ThermalConductivityGuid { get; }

		public int Type
		{
			// Type is the only value cast to int; all the others are read as double.
			get { return (int)_sourceObject[TypeGuid].Value; }
		}

		public double Density
		{
			get { return (double)_sourceObject[DensityGuid].Value; }
		}

		public double Stress
		{
			get { return (double)_sourceObject[StressGuid].Value; }
		}

		public double CompressionLimit
		{
			get { return (double)_sourceObject[CompressionLimitGuid].Value; }
		}

		public double YieldStrength
		{
			get { return (double)_sourceObject[YieldStrengthGuid].Value; }
		}

		public double SpecificHeat
		{
			get { return (double)_sourceObject[SpecificHeatGuid].Value; }
		}

		public double Elasticity
		{
			get { return (double)_sourceObject[ElasticityGuid].Value; }
		}

		public double Puasson
		{
			get { return (double)_sourceObject[PuassonGuid].Value; }
		}

		public double Shear
		{
			get { return (double)_sourceObject[ShearGuid].Value; }
		}

		public double Expansion
		{
			get { return (double)_sourceObject[ExpansionGuid].Value; }
		}

		public double ThermalConductivity
		{
			get { return (double)_sourceObject[ThermalConductivityGuid].Value; }
		}
	}
}
