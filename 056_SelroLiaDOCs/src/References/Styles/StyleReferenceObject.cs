/*
 * Base object for entries of the styles reference. It holds the GUID keys under which style fields
 * and links are looked up, and it exposes the class and the name with the types this reference
 * uses. StylesReference creates instances through the internal constructor, and derived style
 * objects reuse these keys to read their own parameters.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model;
namespace SelroLia.DOCs.References.Styles
{
	public class StyleReferenceObject : SpecialReferenceObject<StylesReference>
	{
				/// <summary>
				/// GUIDs that index parameters through this[...]. StyleResourcesObject takes
				/// Utilization, HasCollisions and ElementStyleSettings from here; its FilterTerms
				/// property reads the ResourceFilterTerms key, not FilterTerms.
				/// </summary>
				public class FieldKeys
		{
						public static readonly Guid Name = new Guid("959f9093-120d-46b1-b095-4bf321fabf6e");
			
						public static readonly Guid Utilization = new Guid("98bca196-b1e4-477a-8293-5f66465cf7ca");
			
						public static readonly Guid FilterTerms = new Guid("d4aa18f4-1107-46a3-a2ba-90f649205e0a");
			
						public static readonly Guid Additional = new Guid("50544497-0d55-4ebc-a70e-a59c37c3b7f5");
			
						public static readonly Guid ElementStyleSettings = new Guid("72c2c01a-62fd-4721-94bb-9fa6b31b270d");
			
						public static readonly Guid UseDelay = new Guid("a370ddd6-0f9a-4f4a-835f-a0f8889f782b");
			
						public static readonly Guid ConnectedWithControlPointProjection = new Guid("0a84d37d-c5fe-4275-b305-766189b99bb1");
			
						public static readonly Guid LineColor = new Guid("2c00a87c-145a-498d-9f52-66297479e4f0");
			
						public static readonly Guid BackgroundColor = new Guid("d047ca93-3971-46ba-9611-9049b3513927");
			
						public static readonly Guid Thickness = new Guid("e0c9f05f-8fd8-411a-b5b3-0b00217a5118");
			
						public static readonly Guid DependencyAdditional = new Guid("cb4deee0-6883-4bf8-862e-fd082777ff98");
			
						public static readonly Guid Figure = new Guid("4d64ea7b-d508-46b3-a21f-153f9511afc9");
			
						public static readonly Guid HasCollisions = new Guid("b4c5860d-7dd8-432e-a4b9-6c0c23ddda7b");
			
						public static readonly Guid ResourceFilterTerms = new Guid("68951f16-0141-4a77-b56f-3fbf37f2c486");
		}
		
		/// <summary>
		/// Link GUIDs. StylesReference.Factory checks all three when loading, and
		/// StyleResourcesObject reads and writes its planning category through PlanningCategory.
		/// </summary>
		public class RelationKeys
		{
						public static readonly Guid StyleHighlightedDateHighlightedDateTypes = new Guid("3777bdf1-dbce-4a55-a4ca-415ab29ad28a");
			
						public static readonly Guid StyleElementHighlightedDateTypes = new Guid("4003a767-071d-4e0d-b354-ccf9985a7e2b");
			
						public static readonly Guid PlanningCategory = new Guid("07b33e73-6250-46dd-a0ff-91e0d5d49c2c");
		}
		
		internal StyleReferenceObject(StylesReference reference)
			: base(reference)
		{
		}
		
		public StyleType Class
		{
			get
			{
				// The cast throws InvalidCastException if the base class object is not a
				// StyleType. StyleTypes.CreateClassObject builds every node of this tree as a
				// StyleType.
				return (StyleType)base.Class;
			}
		}

		public StringParameter Name
		{
			get
			{
				return (StringParameter)this[FieldKeys.Name];
			}
		}
	}
}
