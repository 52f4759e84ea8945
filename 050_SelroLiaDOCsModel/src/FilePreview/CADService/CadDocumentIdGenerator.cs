/*
 * Hands out sequential ids shared by every caller, starting at 1; the lock keeps two concurrent
 * calls from returning the same value.
 */
using System;

namespace SelroLia.DOCs.Model.FilePreview.CADService
{
    internal static class CadDocumentIdGenerator
    {
        static readonly object _lockObject = new Object();
        static int _id = 0;

        public static int Generate()
        {
            lock (_lockObject)
            {
                return ++_id;
            }
        }
    }
}
