/*
 * Defines a marker attribute with no data that may appear once on a method and is inherited by
 * overriding methods.
 */
using System;

namespace SelroLia.DOCs.Model.FilePreview.DocumentSharing
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class GetSharedDocumentCreatorMethodAttribute : Attribute
    {
        public GetSharedDocumentCreatorMethodAttribute()
        {
        }
    }
}
