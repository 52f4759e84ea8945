/*
 * Class node of the conversion format tree; IsConversionFormatReferenceObject reports whether the
 * class inherits from the class keyed in ConversionFormatTypes.Keys.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.ConversionTaskQueue.ConversionFormat
{
	public class ConversionFormatType : ClassObject
	{
		internal ConversionFormatType(ConversionFormatTypes owner) : base(owner)
		{
		}

		public new ConversionFormatTypes Classes
		{
			get { return (ConversionFormatTypes) base.Classes; }
		}

		public bool IsConversionFormatReferenceObject => IsInherit(ConversionFormatTypes.Keys.ConversionFormatReferenceObject);
    }
}
