/*
 * Wraps a technology element as an ISupportReports node for document sets, giving its class,
 * children, designation and display text. GetCoreObject returns the wrapped element.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.Common.Adapters;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.TechnologyElements;
using static SelroLia.Model.Technology.References.TechnologyElements.StructuredTechnologicalOperation;
using static SelroLia.Model.Technology.References.TechnologyElements.StructuredTechnologicalProcess;
using static SelroLia.Model.Technology.References.TechnologyElements.StructuredTechnologicalStep;

namespace SelroLia.Model.Technology.SetOfDocuments
{
	internal class SupportReportsObjectAdapter : ISupportReports
	{
		readonly TechnologyElement _technologyElement;
		/// <summary>
		/// Guid of the link group that marks children taking part in a document set.
		/// </summary>
		static readonly Guid SetOfDocumentsRelationGuid = new Guid("cc38caed-f747-45ce-9fbf-771566841796");

		public SupportReportsObjectAdapter(TechnologyElement technologyElement)
		{
			_technologyElement = technologyElement;
		}

		/// <summary>
		/// A new class adapter is created on each access.
		/// </summary>
		public IClassObject Class => new ClassObjectAdapter(_technologyElement.Class);

		public Guid Guid => _technologyElement.Guid;

		public IEnumerable<ISupportReports> GetChildren()
		{
			// Loads the children recursively, then keeps the technology elements that have a
			// to-many link group with SetOfDocumentsRelationGuid, each wrapped in a new adapter.
			// The filter runs lazily on enumeration.
			return _technologyElement.Children.RecursiveLoad()
				.Where(o => o.Links.ToMany.LinkGroups.Where(g => g.Guid == SetOfDocumentsRelationGuid).Any())
				.OfType<TechnologyElement>()
				.Select(o => new SupportReportsObjectAdapter(o));
		}

		public string Name => _technologyElement.Name;

		public string GetDesignation()
		{
			 // Only technological processes have a designation; every other element gives an empty
			 // string.
			 if (_technologyElement is StructuredTechnologicalProcess structuredTechnologicalProcess)
			 {
				 return structuredTechnologicalProcess.Denotation;
			 }

			 return string.Empty;
		}


		public ReferenceObject GetCoreObject() => _technologyElement;

		/// <summary>
		/// Operations show "Order Name", steps show "Order Text" and processes show "Name
		/// Denotation". Anything else uses the element's own text.
		/// </summary>
		public override string ToString()
		{
			if (_technologyElement is StructuredTechnologicalOperation operation)
			{
				return $"{operation.Order} {operation.Name}";
			}

			if (_technologyElement is StructuredTechnologicalStep step)
			{
				return $"{step.Order} {step.Text}";
			}

			if (_technologyElement is StructuredTechnologicalProcess process)
			{
				return $"{process.Name} {process.Denotation}";
			}

			return _technologyElement.ToString();
		}
	}

}
