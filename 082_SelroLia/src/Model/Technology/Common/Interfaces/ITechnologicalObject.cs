/*
 * A reference object that accepts an ITechnologicalObjectsVisitor, for double dispatch over
 * technological object types.
 */
namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface ITechnologicalObject : IReferenceObject
	{
		void Accept(ITechnologicalObjectsVisitor visitor);
	}
}
