/*
 * Visitor over query preview commands, with one Visit for each kind: 3D and 2D fragment commands,
 * and select and deselect commands.
 */
using SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview.Fragments;
using SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview.SelectObjects;

namespace SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview
{
    public interface ICommandVisitor
    {
        void Visit(Fragment3DCommand command);
        void Visit(Fragment2DCommand command);
        void Visit(SelectObjectCommand command);
        void Visit(DeselectObjectCommand command);
    }
}
