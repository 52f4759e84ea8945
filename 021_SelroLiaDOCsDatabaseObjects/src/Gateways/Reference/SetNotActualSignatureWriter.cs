/*
 * Adds to a batch an update that sets Actual to 0 on signatures of older versions of the saved
 * objects. This happens only when the gateway is not desktop, its group supports signatures, and
 * the user is not allowed the ObjectChangeSignature command on the object. The update is only
 * queued on the batch, not run here.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	internal static class SetNotActualSignatureWriter
	{
		public static void Save(ReferenceGateway gateway, Batch batch, TempDataObject data)
		{
			if (gateway.SupportsDesktop)
				return;

			if (!gateway.Group.SupportsSignature)
				return;

			AllowedObjectInfo info;

			// If the user may change signatures on this object, the earlier signatures are left
			// actual and nothing is queued.
			if (gateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectChangeSignature, gateway.Group, data.DataObject.Key.Id, out info))
				return;

			SaveCore(gateway, batch, data);
		}

		public static void Save(ReferenceGateway gateway, Batch batch, Dictionary<Int32, TempDataObject> tempData)
		{
			if (gateway.SupportsDesktop)
				return;

			if (!gateway.Group.SupportsSignature)
				return;

			foreach (TempDataObject data in tempData.Values)
			{
				AllowedObjectInfo info;

				// The dictionary keys are not used; each value is checked on its own, and a denied
				// object does not stop the others.
				if (gateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectChangeSignature, gateway.Group, data.DataObject.Key.Id, out info))
					continue;

				SaveCore(gateway, batch, data);
			}
		}

		private static void SaveCore(ReferenceGateway gateway, Batch batch, TempDataObject data)
		{
			var selectQuery = SelectQueryBuilder.Create(gateway.Group, gateway.Database);
			selectQuery.EncryptionSupported = gateway.EncryptionSupported;
			selectQuery.AddField(SystemFields.ObjectPK);
			// The subquery finds the primary keys of the group's rows for this object whose
			// version is below the saved one. For example, saving version 5 selects the rows of
			// versions 1 to 4.
			selectQuery.Where.AddTerm(SystemFields.ReferencedObjectID, "=", data.DataObject.Key.Id);
			selectQuery.Where.AddTerm(SystemFields.Version, "<", data.Version);

			var updateQuery = UpdateQueryBuilder.Create(SystemTables.Signatures, gateway.Database);
			updateQuery.SetQueryName("55775016-892F-4F0D-ABF0-C2CDFF9A7A54");
			updateQuery.SetFieldValue(Fields.Signatures.Actual, 0);
			updateQuery.Where.AddTerm(Fields.Signatures.ReferenceID, "=", gateway.Group.Key.Id);
			// Only signatures of this reference group with State 1 whose ObjectPK is among the
			// older version rows are changed.
			updateQuery.Where.AddTerm(Fields.Signatures.State, "=", 1);
			updateQuery.Where.AddOneOfTerm(Fields.Signatures.ObjectPK, selectQuery);

			batch.AddQuery(updateQuery);
		}
	}
}
