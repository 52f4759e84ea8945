using System;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    /// <summary>
    /// A settable switch for dynamic preview plus the Guid of the data model to load by.
    /// </summary>
    public interface ISupportDynamicPreviewContext
    {
        Guid LoadByDataModel { get; set; }
        bool UseDynamicPreview { get; set; }
    }
}
