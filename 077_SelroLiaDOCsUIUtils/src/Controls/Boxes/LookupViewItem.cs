/*
 * Base class for items shown in lookup boxes, identified by Id and ParentId. A snapshot type holds
 * a tree box's selection and expanded node Ids across an items refresh.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Utils;

namespace SelroLia.DOCs.UI.Utils.Controls.Boxes
{
    public abstract class LookUpViewItem : ILookUpViewItem
    {
        public string Name { get; set; }

        public virtual IconShell Icon { get; set; }

        public int Id { get; set; }

        public int ParentId { get; set; }

        public virtual object ToolTip { get; protected set; }

        public bool IsDataLoading { get; protected set; }

        /// <summary>
        /// Two items are equal when both Id and ParentId match, whatever their Name. The hash
        /// combines the same two fields, so Id 5 with ParentId 3 hashes to 6.
        /// </summary>
        public override bool Equals(object obj)
        {
            LookUpViewItem compare = obj as LookUpViewItem;

            return compare != null && Id == compare.Id && ParentId == compare.ParentId;
        }

        public override int GetHashCode()
        {
            return Id ^ ParentId;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class RefreshTreeItemsData
    {
        public RefreshTreeItemsData(ILookUpViewItem currentSelectedItem, ILookUpViewItem currentViewFocusedRow, IEnumerable<int> expandedIdNodes)
        {
            CurrentSelectedItem = currentSelectedItem;
            CurrentViewFocusedRow = currentViewFocusedRow;
            // The Ids are copied into a new list, so later changes to the passed sequence don't
            // affect the snapshot; a null sequence throws ArgumentNullException.
            ExpandedIdNodes = new List<int>(expandedIdNodes).AsReadOnly();
        }

        public ILookUpViewItem CurrentSelectedItem { get; }

        public ILookUpViewItem CurrentViewFocusedRow { get; }

        public System.Collections.ObjectModel.ReadOnlyCollection<int> ExpandedIdNodes { get; }
    }
}
