using System.Collections.Generic;

namespace SelroLia.DOCs.Model.FilePreview
{
    /// <summary>
    /// Returns the preview parameters that an object supports.
    /// </summary>
    public interface ISupportPreviewParameters
    {
        IEnumerable<PreviewParameterInfo> GetPreviewParameters();
    }
}
