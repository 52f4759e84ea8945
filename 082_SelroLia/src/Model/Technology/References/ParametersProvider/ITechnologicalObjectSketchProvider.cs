/*
 * Exposes a sketch file, a SketchChanged event, and the CAD object and value receivers. The
 * piece-selection, process, operation and step providers all extend it.
 */
using System;
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.Model.Technology.References.ParametersProvider
{
	public interface ITechnologicalObjectSketchProvider
	{
		event EventHandler SketchChanged;

		FileObject Sketch { get; }
		CADObjectReceiver CADObjectReceiver { get; }
		global::SelroLia.Technology.References.CADValuesReceiver CADValuesReceiver { get; }
	}
}
