/*
 * Format settings for an editor: a mask and its type, a flag to reuse the mask for display, a
 * format provider and string, and a read-only default. GetDisplayText turns an edit value into
 * text.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Controls.RepositoryManager;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface IFormatInfo
	{
		string Mask { get; set; }

		MaskType MaskType { get; set; }

		bool MaskUseAsDisplayFormat { get; set; }

		IFormatProvider FormatProvider { get; set; }

		string FormatString { get; set; }

		string DefaultFormatString { get; }

		string GetDisplayText(object editValue);
	}
}
