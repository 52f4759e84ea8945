/*
 * A technological object that also exposes its Order as a string.
 */
namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface ITechnologicalOperation : ITechnologicalObject, IReferenceObject
	{
		string Order { get; }
	}
}
