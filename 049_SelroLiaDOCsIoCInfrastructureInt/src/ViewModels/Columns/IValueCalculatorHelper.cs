/*
 * Supplies the pair used for a null value and converts any result object into the same object and
 * string pair shape.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    public interface IValueCalculatorHelper
    {
		KeyValuePair<object, string> NullValue { get; }

		KeyValuePair<object, string> Convert(object result);
    }
}
