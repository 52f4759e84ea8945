/*
 * Exposes the link actions as a set, which holds each BorrowLinkInfo only once.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.References.Borrowing
{
    internal interface ILinkActions
    {
        HashSet<BorrowLinkInfo> LinkActions { get; }
    }

}
