/*
 * An error code with detail entries and flags marking a database or internal error.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common.Errors;

namespace SelroLia.DOCs.Common
{
    public interface IRequestResultError
    {
        int Code { get; }
        List<ErrorData> Data { get; }
        bool IsDatabaseError { get; }
        bool IsInternalError { get; }
    }
}
