/*
 * Category-keyed text output: clear everything or one category, and write text, optionally with a
 * date.
 */
using System;

namespace SelroLia.DOCs.Common
{
    public interface IOutputView
    {
        void Clear();
        void ClearCategory(string category);
        void WriteString(string category, string text);
        void WriteString(string category, string text, DateTime date);
    }
}
