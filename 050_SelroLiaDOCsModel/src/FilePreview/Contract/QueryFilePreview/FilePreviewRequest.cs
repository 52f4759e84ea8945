using System.Collections.Generic;
using System.Runtime.Serialization;
using SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview.Fragments;
using SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview.SelectObjects;

namespace SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview
{
    /// <summary>
    /// A request to the document shown in a preview control (<see cref="IQueryFilePreviewControl"/>):
    /// its commands, run in their order.
    /// </summary>
    [DataContract]
    public class FilePreviewRequest
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual List<FilePreviewRequestCommand> Commands { get; set; } = new List<FilePreviewRequestCommand>();
    }

    /// <summary>
    /// A command of a <see cref="FilePreviewRequest"/>; the control's <see cref="ICommandVisitor"/> runs it.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Fragment3DCommand))]
    [KnownType(typeof(Fragment2DCommand))]
    [KnownType(typeof(SelectObjectCommand))]
    [KnownType(typeof(DeselectObjectCommand))]
    public abstract class FilePreviewRequestCommand
    {
        public abstract void Accept(ICommandVisitor visitor);
    }
}
