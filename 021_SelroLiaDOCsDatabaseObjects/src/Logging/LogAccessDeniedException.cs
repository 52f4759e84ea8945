/*
 * Exception type whose only data is the message it hands to its base.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging;

public class LogAccessDeniedException : Exception
{
    public LogAccessDeniedException(string message) : base(message)
    {
    }
}
