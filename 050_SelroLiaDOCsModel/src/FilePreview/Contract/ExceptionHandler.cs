using System;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    /// <summary>
    /// Callback that takes an exception in the file preview contract.
    /// </summary>
    public delegate void ExceptionHandler(Exception e);
}
