/*
 * Numeric repository item with a settable value type. Its generic validator takes a use flag and a
 * nullable bound, for both minimum and maximum, plus optional format info.
 */
using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface IRepositoryItemFloatEdit : IRepositoryItem
	{
		Type EditValueType { get; set; }

		void InitializeValidator<T>(bool useMinValue, bool useMaxValue, T? minValue, T? maxValue, IFormatInfo formatInfo = null) where T : struct;
	}
}
