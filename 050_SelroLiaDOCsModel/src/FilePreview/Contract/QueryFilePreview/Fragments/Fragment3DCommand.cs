/*
 * Carries no data; only its serialized type marks it, and Accept routes it to the visitor's
 * matching overload.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview.Fragments
{
    /// <summary>
    /// Команда 3D фрагмента.
    /// </summary>
    [DataContract]
    public class Fragment3DCommand : FilePreviewRequestCommand
    {
        public override void Accept(ICommandVisitor visitor) => visitor.Visit(this);
    }
}
