/*
 * Disposable calculator with a separate Initialize step and a Calculate that maps calculation
 * parameters to an object and string pair.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    public interface IValueCalculator : IDisposable
    {
        void Initialize();
        KeyValuePair<object, string> Calculate(ICalculationParameters calculationParameters);
    }
}
