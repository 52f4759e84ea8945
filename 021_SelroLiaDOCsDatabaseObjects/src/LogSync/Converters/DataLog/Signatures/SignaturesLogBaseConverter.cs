/*
 * Shared helpers for the signature converters. GetSignedObjectVersion chooses which version of a
 * target object a signature refers to. GetSignaturePk finds the primary key of the signature row
 * stored for a given reference, object and version. Both helpers query the database on every call
 * and reuse the database and session held by the base converter.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using System;
using PrimaryKey = SelroLia.DOCs.Data.PrimaryKey;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Signatures
{
    internal abstract class SignaturesLogBaseConverter : DataLogBaseConverter
    {
        protected SignaturesLogBaseConverter(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        /// <summary>
        /// A new ReferenceVersionsGateway is created for the group's id on each call. True returns
        /// the object's actual version, and false returns its last version.
        /// </summary>
        protected int GetSignedObjectVersion(SelroLia.DOCs.Data.ParameterGroup targetParameterGroup, Guid targetObjectGuid, bool signActualVersion)
        {
            var referenceVersionsGateway = new ReferenceVersionsGateway(((PrimaryKey)targetParameterGroup.Key).Id, _database, _session);
            return signActualVersion
                ? referenceVersionsGateway.GetObjectActualVersion(targetObjectGuid)
                : referenceVersionsGateway.GetObjectLastVersion(targetObjectGuid);
        }

        protected int GetSignaturePk(int parameterGroupId, int objectId, int objectVersion)
        {
            // A signature row points to an object row by that row's PK, so the group, object and
            // version are first turned into the PK.
            int objectPk = DatabaseObjectsReader.GetObjectPk(parameterGroupId, objectId, objectVersion, _database);

            // Only the reference id and the object PK filter this query, and First takes a single
            // row, so signature type and user play no part in which key is returned.
            return SelectQueryBuilder
                .Create(SystemTables.Signatures, _database)
                .First()
                .AddField(Fields.Signatures.PK)
                .WithTerm(Fields.Signatures.ReferenceID, "=", parameterGroupId)
                .WithTerm(Fields.Signatures.ObjectPK, "=", objectPk)
                .ExecuteInt();
        }
    }
}
