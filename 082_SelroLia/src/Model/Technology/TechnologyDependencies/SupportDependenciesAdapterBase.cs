/*
 * Base adapter that lets a technology reference object act as a vertex in the dependency graph.
 * Subclasses supply the duration value and its unit, and the base converts that value to minutes.
 * The base also creates, reads and counts dependency objects through the object's one-to-many link
 * to the technology dependencies reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Common.Adapters;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.TechnologyDependencies;
using SelroLia.Model.Technology.References.TechnologyElements;
using SelroLia.Model.Technology.TechnologyDependencies.Interfaces;

namespace SelroLia.Model.Technology.TechnologyDependencies
{
	internal abstract class SupportDependenciesAdapterBase : ReferenceObjectAdapter, ISupportDependencies
	{
		private static readonly Guid CriticalPathUnitLinkGuid = new Guid("683baca3-ce92-4175-ae1b-35c9a1a40fb9");
		private static readonly Guid TechnologyDependenciesReferenceGuid = new Guid("b539c18a-d3e5-4ed1-87a9-2f9bcc93eebf");
		private static readonly Guid MinuteReferenceObjectGuid = new Guid("c63f08aa-ae67-4350-ba75-41b7d494d7ca");

		private readonly ReferenceObject _referenceObject;
		
		protected SupportDependenciesAdapterBase(ReferenceObject referenceObject)
			: base(referenceObject)
		{
			_referenceObject = referenceObject;
		}

		public abstract Unit GetUnit();

		public abstract double GetProductionUnitTime();

		/// <summary>
		/// Objects without a system order report -1.
		/// </summary>
		int ISupportDependencies.OrderNumber => _referenceObject.SystemFields.Order ?? -1;

		/// <summary>
		/// Creates and saves a dependency object from this vertex to toObject, then links it to
		/// this object and returns its wrapper; a null toObject leaves the target unset. The
		/// dependency is saved before the link is added inside Modify.
		/// </summary>
		public ITechnologyElementDependency CreateDependency(DependencyType dependencyType, ISupportDependencies toObject, double delay, ReferenceObject unit)
		{
			var objectTo = toObject?.GetCoreObject();
			var technologyDependenciesReference = new TechnologyDependenciesReference(_referenceObject.Reference.Connection);
			var dependencyObject = technologyDependenciesReference.CreateReferenceObject();

			dependencyObject.SetFromTechnologyObject(_referenceObject);
			dependencyObject.DependencyType.Value = (int)dependencyType;
			dependencyObject.SetToTechnologyObject(objectTo);
			dependencyObject.Delay.Value = delay;

			dependencyObject.SetDelayUnits(unit);
			dependencyObject.EndChanges();

			OneToManyLink technologyDependenciesRelation = GetTechnologyDependenciesRelation();
			_referenceObject.Modify(_ => technologyDependenciesRelation.AddLinkedObject(dependencyObject));

			return dependencyObject.Create();
		}

		/// <summary>
		/// Lazy: the linked objects are reloaded only when enumeration starts, and again on each
		/// new enumeration. Linked objects that are not dependency factories are skipped.
		/// </summary>
		public IEnumerable<ITechnologyElementDependency> GetDependencies()
		{
			OneToManyLink technologyDependenciesRelation = GetTechnologyDependenciesRelation();

			technologyDependenciesRelation.Objects.Reload();
			var factories = technologyDependenciesRelation.Objects.OfType<ITechnologyElementDependencyFactory>();

			foreach (ITechnologyElementDependencyFactory factory in factories)
				yield return factory.Create();
		}

		public bool HasDependencies
		{
			get
			{
				OneToManyLink technologyDependenciesRelation = GetTechnologyDependenciesRelation();
				// Counts the linked rows without reloading them first, unlike GetDependencies.
				int rowsCount = technologyDependenciesRelation.Objects.GetCount();
				return rowsCount > 0;
			}
		}
		
		/// <summary>
		/// Returns the raw subclass value when there is no unit; otherwise converts it from that
		/// unit to the minute unit found by guid.
		/// </summary>
		public double GetDurationInMinutes()
		{
			double duration = GetProductionUnitTime();
			Unit unit = GetUnit();
			if (unit == null)
				return duration;

			Unit minute = _referenceObject.Reference.Connection.References.Units.Find(MinuteReferenceObjectGuid);
			return UnitReference.Convert(duration, unit, minute);
		}

		private OneToManyLink GetTechnologyDependenciesRelation()
		{
			// Throws when the object has no to-many link for the dependencies reference, so every
			// dependency member requires that link.
			if (!(_referenceObject.Links.ToMany.FirstOrDefault(g => g.LinkReference.ParameterGroup.Guid == TechnologyDependenciesReferenceGuid) is OneToManyLink result))
				throw new InvalidOperationException(Messages.TechnologyLinkToTechnologyDependenciesIsMissing);

			return result;
		}

		public override string ToString()
		{
			// Structured operations print their system order, name and own Order field; other
			// objects print their system order and default text.
			return _referenceObject is StructuredTechnologicalOperation structuredTechnologicalOperation
				? $"{structuredTechnologicalOperation.SystemFields.Order} {structuredTechnologicalOperation.Name} {structuredTechnologicalOperation.Order}"
				: $"{_referenceObject.SystemFields.Order} {_referenceObject}";
		}
	}
}
