/*
 * TypeConverter that renders a MailTaskPriority as its resource caption whenever the requested
 * target type is string.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace SelroLia.DOCs.Model.Mail
{
    public class MailTaskPriorityConverter : TypeConverter
    {
		private static readonly Type _stringType = typeof(String);

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Only priority-to-string conversions are handled here, and everything else goes to
			// the base converter. An undefined priority converts to null.
			if (destinationType == _stringType && value is MailTaskPriority)
			{
				var mailTaskPriority = (MailTaskPriority)value;
				return mailTaskPriority.GetCaption();
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
