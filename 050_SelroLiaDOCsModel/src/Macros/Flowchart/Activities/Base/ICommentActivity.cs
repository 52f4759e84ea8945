/*
 * Lets a flowchart activity carry an editable text comment.
 */
using System.Activities;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base
{
    public interface ICommentActivity
    {
        string Comment { get; set; }
    }
}
