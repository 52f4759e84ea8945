/*
 * Carries no data of its own; Accept routes it to the visitor's Visit overload for a select
 * command.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview.SelectObjects
{
    /// <summary>
    /// Команда выделения объекта.
    /// </summary>
    [DataContract]
    public class SelectObjectCommand : FilePreviewRequestCommand
    {
        public override void Accept(ICommandVisitor visitor) => visitor.Visit(this);
    }
}
