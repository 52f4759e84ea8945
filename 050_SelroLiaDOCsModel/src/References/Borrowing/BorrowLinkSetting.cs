/*
 * Holds one borrowing link's settings: the link's Guid, whether it is visible, and its borrow
 * status.
 */
namespace SelroLia.DOCs.Model.References.Borrowing
{
    using System;

    public class BorrowLinkSetting
    {
        public Guid LinkGuid { get; set; }

        public bool Visible { get; set; }

        /// <summary>
        /// Статус типа заимствований
        /// </summary>
        public BorrowObjectStatus Status { get; set; }
    }
}
