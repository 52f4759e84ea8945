/*
 * One signature record: key, signature type id, date, signing user id, state, resolution text, an
 * Actual flag, digital signature bytes, signed parameters as a string, and on-behalf-of and
 * credential ids.
 */
using System;
using SelroLia.DOCs.Model.Signatures;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeSignature
    {
        internal DataExchangeSignature()
        {
        }

        public int Key { get; internal set; }

        public int TypeId { get; internal set; }

        public DateTime Date { get; internal set; }

        public int UserId { get; internal set; }

        public SignatureState State { get; internal set; }

        public string Resolution { get; internal set; }

        public bool Actual { get; internal set; }

        /// <summary>
        /// The stored array reference is returned as is, so changes to its bytes affect this
        /// record.
        /// </summary>
        public byte[] DigitalSignature { get; internal set; }

        public string SignedParameters { get; internal set; }

        public int OnBehalfOf { get; internal set; }

        public int CredentialId { get; internal set; }
    }
}
