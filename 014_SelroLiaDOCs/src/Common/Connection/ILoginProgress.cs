/*
 * Receives progress messages, as text, while a login completes.
 */
using System;

namespace SelroLia.DOCs.Common.Connection
{
    internal interface ILoginProgress
    {
        void Report(String progress);
    }
}
