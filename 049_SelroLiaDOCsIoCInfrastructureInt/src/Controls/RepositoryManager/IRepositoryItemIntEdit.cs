/*
 * Numeric repository item with a settable value type. It has a generic validator taking flagged
 * nullable bounds and optional format info, and it reports a control name.
 */
using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface IRepositoryItemIntEdit : IRepositoryItem
	{
		Type EditValueType { get; set; }

		void InitializeValidator<T>(bool useMinValue, bool useMaxValue, T? minValue, T? maxValue, IFormatInfo formatInfo = null) where T : struct;
		string GetControlName();
	}
}
