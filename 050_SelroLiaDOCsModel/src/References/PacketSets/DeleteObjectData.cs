/*
 * Records one object queued for deletion. Added and ToServer are fixed by whoever constructs it,
 * and DeletedFromServer is filled in later from the server result. ToString defers to the object,
 * so Object must not be null.
 */
using System;

namespace SelroLia.DOCs.Model.References.PacketSets
{
	using Classes;

	internal sealed class DeleteObjectData
    {
        #region Constructors

        public DeleteObjectData(ReferenceObject referenceObject, bool added, bool toServer)
        {
            Object = referenceObject;
            Added = added;
            ToServer = toServer;
        }

        #endregion

        #region Properties

        public ReferenceObject Object { get; }

        public bool Added { get; }

        public bool ToServer { get; }

        /// <summary>
        /// Stays false for objects that were not sent to the server, because only a server result
        /// sets it.
        /// </summary>
        public bool DeletedFromServer { get; set; }

        #endregion

        #region Methods

        public override string ToString()
        {
            return Object.ToString();
        }

        #endregion
    }

}
