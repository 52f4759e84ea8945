/*
 * Copies five check-out settings from a CheckOutParameters instance into a separate mutable object
 * for the data log. Since every copied value is a bool or an int, later edits to either object do
 * not affect the other.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    public sealed class DatalogCheckOutParameters
    {
        /// <summary>
        /// Version is copied whatever UseLockVersion holds; a null argument throws
        /// NullReferenceException on the first read.
        /// </summary>
        public DatalogCheckOutParameters(CheckOutParameters checkOutParameters)
        {
            this.MarkAsDeleted = checkOutParameters.MarkAsDeleted;
            this.CanSetSignaturesNotActual = checkOutParameters.CanSetSignaturesNotActual;
            this.CheckoutDeleted = checkOutParameters.CheckoutDeleted;

            this.UseLockVersion = checkOutParameters.UseLockVersion;
            this.Version = checkOutParameters.Version;
        }

        public bool MarkAsDeleted { get; set; }
        public bool CanSetSignaturesNotActual { get; set; }
        public bool CheckoutDeleted { get; set; }
        public bool UseLockVersion { get; set; }
        public int Version { get; set; }
    }
}
