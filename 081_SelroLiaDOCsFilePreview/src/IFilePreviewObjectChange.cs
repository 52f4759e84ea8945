using System.Collections.Generic;

namespace SelroLia.DOCsFilePreview
{
    /// <summary>
    /// Receives the objects the user changed in the preview control.
    /// </summary>
    public interface IFilePreviewObjectChange
    {
        void ObjectChange(List<SelroLia.Model.ModelObject> objs);
    }
}
