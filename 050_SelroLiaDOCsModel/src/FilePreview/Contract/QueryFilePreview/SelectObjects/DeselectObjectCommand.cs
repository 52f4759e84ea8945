/*
 * Carries no data of its own; Accept routes it to the visitor's Visit overload for a deselect
 * command.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview.SelectObjects
{
    /// <summary>
    /// Команда снятия выделения объекта.
    /// </summary>
    [DataContract]
    public class DeselectObjectCommand : FilePreviewRequestCommand
    {
        public override void Accept(ICommandVisitor visitor) => visitor.Visit(this);
    }
}
