/*
 * Class tree of the styles reference. Keys holds the GUID of each style type, and the properties
 * look those types up with Find. CreateClassObject makes every node a StyleType, whose Is... flags
 * test inheritance from the same keys. StylesReference uses those flags to choose which style
 * object to create.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
namespace SelroLia.DOCs.References.Styles
{
	public class StyleTypes : SpecialClassTree<StyleType>
	{
				/// <summary>
				/// Keys.StyleReferenceObject has the same value as StylesReference.ReferenceId.
				/// </summary>
				public class Keys
		{
						public static readonly Guid StyleReferenceObject = new Guid("ddafd37c-49e2-42ca-b0ea-ba56d32847e6");
			
						public static readonly Guid StyleChartObject = new Guid("7b756fa5-086c-48f8-a956-0e36727b03ea");
			
						public static readonly Guid StyleHighlightedDateObject = new Guid("ad93a04a-3ab8-4a4e-8151-a54b7f88f8cf");
			
						public static readonly Guid StyleLinkObject = new Guid("eb3520b1-6aca-4814-b101-f4b0f80434e3");
			
						public static readonly Guid StyleObject = new Guid("7007fb0e-b118-4e1a-9b9d-934cc6aafbd2");
			
						public static readonly Guid StyleRoadMapElementObject = new Guid("bae45eb1-339d-4185-b5cf-64a9d6eba5c0");
			
						public static readonly Guid StyleResourcesObject = new Guid("3f8b174f-4f75-472f-9f91-49accf01ea54");
			
						public static readonly Guid StyleLabelObject = new Guid("3b8c43fb-6568-4991-95ad-1762461e26c7");
			
						public static readonly Guid ResourceUsagesOrderStyleObject = new Guid("e4e7b650-97f1-4722-893f-a96449ec2ff1");
			
						public static readonly Guid GroupUsedStyleObject = new Guid("3d23e4b4-6841-42d7-8298-9942fa57a720");
		}
		
		internal StyleTypes(ParameterGroup group)
			: base(group)
		{
		}
		
		public StyleType StyleReferenceObject
		{
			get
			{
				// Looks the type up by GUID in the base tree; the other properties follow the same
				// pattern with their own keys.
				return base.Find(StyleTypes.Keys.StyleReferenceObject);
			}
		}
		
		public StyleType StyleChartObject
		{
			get
			{
				return base.Find(StyleTypes.Keys.StyleChartObject);
			}
		}
		
		public StyleType StyleLinkObject
		{
			get
			{
				return base.Find(StyleTypes.Keys.StyleLinkObject);
			}
		}
		
		public StyleType StyleObject
		{
			get
			{
				return base.Find(StyleTypes.Keys.StyleObject);
			}
		}
		
		public StyleType StyleResourcesObject
		{
			get
			{
				return base.Find(StyleTypes.Keys.StyleResourcesObject);
			}
		}
		
		public StyleType ResourceUsagesOrderStyleObject
		{
			get
			{
				return base.Find(StyleTypes.Keys.ResourceUsagesOrderStyleObject);
			}
		}
		
		public StyleType GroupUsedStyleObject
		{
			get
			{
				return base.Find(StyleTypes.Keys.GroupUsedStyleObject);
			}
		}

        protected override StyleType CreateClassObject(Guid classGuid)
        {
            // The GUID is not used: every node is a plain StyleType, and types are told apart
            // later through their inheritance flags.
            return new StyleType(this);
        }
	}
}
