/*
 * Internal contract for reporting a column read failure with its message and exception.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    internal interface IColumnReadErrorLogging
    {
        void Error(string message, Exception exception);
    }
}
