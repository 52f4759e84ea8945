/*
 * Carries a check-in comment and the keep-checked-out flag into data-log code. They come either
 * from explicit values or copied from a CheckInParameters instance.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    public sealed class DataLogCheckinParameters
    {
        public DataLogCheckinParameters(string checkinComment, bool keepCheckedOut)
        {
            this.CheckinComment = checkinComment;
            this.KeepCheckedOut = keepCheckedOut;
        }

        /// <summary>
        /// Copies only these two values; a null argument throws NullReferenceException on the first
        /// property read.
        /// </summary>
        public DataLogCheckinParameters(CheckInParameters checkInParameters)
        {
            this.CheckinComment = checkInParameters.CheckinComment;
            this.KeepCheckedOut = checkInParameters.KeepCheckedOut;
        }

        public string CheckinComment { get; set; }
        public bool KeepCheckedOut { get; set; }
    }
}
