/*
 * Contract for a technological object that exposes its linked sketch file and CAD value and object
 * receivers.
 */
using SelroLia.DOCs.Model.References.Files;
using SelroLia.Model.Technology.References;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.Types
{
	public interface ITechnologicalObjectWithSketch
	{
		CADValuesReceiver SketchValuesReceiver { get; }
		CADObjectReceiver CADObjectReciever { get; }
		FileObject LinkedSketch { get; }
	}
}
