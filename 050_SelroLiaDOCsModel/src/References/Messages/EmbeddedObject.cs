/*
 * Pairs a reference object with a flag for whether it should be linked and a nesting level.
 */
namespace SelroLia.DOCs.Model.References.Messages
{
	public class EmbeddedObject
	{
		public EmbeddedObject(ReferenceObject referenceObject)
		{
			ReferenceObject = referenceObject;
			Linked = true;
		}

		public bool Linked { get; set; }

		public ReferenceObject ReferenceObject { get; private set; }

		public int Level { get; set; }
	}
}
