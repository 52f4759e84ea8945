/*
 * Class tree of the conversion format reference: every Guid yields a ConversionFormatType, and
 * ConversionFormatReferenceObject finds the tree's keyed class by Guid.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.ConversionTaskQueue.ConversionFormat
{
	public class ConversionFormatTypes : SpecialClassTree<ConversionFormatType>
	{
		// ReSharper disable InconsistentNaming
	    public static class Keys
		{
			public static readonly Guid ConversionFormatReferenceObject = new Guid("b1240684-dac3-4750-a1e5-664cd44a8d97");
		}

		public ConversionFormatTypes(ParameterGroup group) : base(group)
		{
		}

		protected override ConversionFormatType CreateClassObject(Guid classGuid)
		{
			// The Guid is ignored, and all classes share one node type.
			return new ConversionFormatType(this);
		}
		
		public ConversionFormatType ConversionFormatReferenceObject => Find(Keys.ConversionFormatReferenceObject);
    }
}
