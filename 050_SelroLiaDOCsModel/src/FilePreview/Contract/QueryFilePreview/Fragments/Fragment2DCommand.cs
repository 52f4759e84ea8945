/*
 * Carries no data; Accept hands it to the visitor's Visit overload for this type, picked at
 * compile time.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview.Fragments
{
    /// <summary>
    /// Команда фрагмента чертежа.
    /// </summary>
    [DataContract]
    public class Fragment2DCommand : FilePreviewRequestCommand
    {
        public override void Accept(ICommandVisitor visitor) => visitor.Visit(this);
    }
}
