/*
 * Turns a byte array into a pair of an object and a string.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns;

public interface IPathCalculatorWpf
{
    KeyValuePair<object, string> Calculate(byte[] bytes);
}
