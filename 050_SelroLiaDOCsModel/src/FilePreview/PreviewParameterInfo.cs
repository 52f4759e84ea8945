/*
 * Carries a named value with a Type; all three properties are settable.
 */
using System;

namespace SelroLia.DOCs.Model.FilePreview
{
    public class PreviewParameterInfo
    {
        public Type Type { get; set; }

        public object Value { get; set; }

        public String Name { get; set; }
    }
}
