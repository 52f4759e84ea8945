/*
 * Reads the signatures recorded for one referenced object and returns them as SignatureDescription
 * objects. The constructor takes a gateway that must already be open, plus the client session.
 * ReadSignatures first builds a select query that joins signatures to signature types, to the
 * users group twice and to the reference parameter group. It then runs that query on the opened
 * gateway and maps each row. Parameter group definitions are loaded through a separate short-lived
 * default gateway. The alias constants tie the select list to the column lookups in the reader.
 */
using System;
using System.Collections.Generic;
using System.Data;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal sealed class SignaturesReader
    {
        public SignaturesReader(DatabaseGateway openedDatabaseGateway, ClientSessionData clientSession)
        {
            // Precondition: the caller must open the connection first, because this class never
            // opens it. A closed gateway fails here with ArgumentException rather than later when
            // the query executes.
            if (openedDatabaseGateway.Connection.State != ConnectionState.Open)
            {
                throw new ArgumentException("The connection must be open.");
            }

            this._openedDatabaseGateway = openedDatabaseGateway;
            this._clientSession = clientSession;
        }


        /// <summary>
        /// Returns an empty list when no signature matches the reference id, the object id and the
        /// version filter.
        /// </summary>
        public List<SignatureDescription> ReadSignatures(SignatureReadParameters signatureReadParameters)
        {
            SelectQueryBuilder getSignaturesQuery = this.CreateGetSignaturesQuery(this._openedDatabaseGateway, signatureReadParameters);
            return ReadSignaturesFromQuery(getSignaturesQuery);
        }


        private SelectQueryBuilder CreateGetSignaturesQuery(DatabaseGateway databaseGateway, SignatureReadParameters readParameters)
        {
            // The auxiliary gateway is used only to load parameter group definitions and is
            // disposed when this block ends. The returned query is bound to databaseGateway, not
            // to auxGateway, so it can still be executed after that disposal.
            using (var auxGateway = DatabaseGateway.CreateDefaultGateway(false))
            {
                var parameterGroupsGateway = new ParameterGroupsGateway(auxGateway, this._clientSession);
                // The group looked up by the reference id describes the table of signed objects,
                // which is joined below as signObj.
                ParameterGroup refGroup = parameterGroupsGateway.GetParameterGroup(readParameters.ReferenceId, false, false, true);
                ParameterGroup usersGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Users, false, false, true, true);

                SelectQueryBuilder getSignaturesQuery = SelectQueryBuilder.Create(SystemTables.Signatures, "sign", databaseGateway);
                getSignaturesQuery
                    .AddJoin(SystemTables.SignatureTypes, "signType", JoinType.Inner)
                        .On
                        .AddTerm("signType", Fields.SignatureTypes.PK, "=", "sign", Fields.Signatures.SignatureID);
                // The same users group is joined twice under different aliases: "u" for the signer
                // and "obof" for the on-behalf-of user. Both joins are left outer, so a signature
                // is still returned when either user row is missing; those user columns then come
                // back as NULL.
                getSignaturesQuery
                    .AddJoin(usersGroup, "u", JoinType.LeftOuter)
                        .On
                        .AddTerm("u", Fields.Users.s_ObjectID, "=", "sign", Fields.Signatures.UserID);
                getSignaturesQuery
                    .AddJoin(usersGroup, "obof", JoinType.LeftOuter)
                        .On
                        .AddTerm("obof", Fields.Users.s_ObjectID, "=", "sign", Fields.Signatures.s_OnBehalfOf);
                // This is an inner join, so signatures whose object row is not found in the
                // reference group are left out of the result.
                getSignaturesQuery
                    .AddJoin(refGroup, "signObj", JoinType.Inner)
                        .On
                        .AddTerm("signObj", SystemFields.Id, "=", "sign", Fields.Signatures.ObjectPK);
                // Users.FullName is selected from both user aliases. Only the obof copy gets an
                // alias, so the reader's lookup of the plain FullName name resolves to the
                // signer's name. The user and object GUIDs are aliased as well, so the reader can
                // tell those columns apart by name.
                getSignaturesQuery
                    .AddField("sign", Fields.Signatures.PK)
                    .AddField("sign", Fields.Signatures.SignatureDate)
                    .AddField("sign", Fields.Signatures.UserID)
                    .AddField("sign", Fields.Signatures.ReferenceID)
                    .AddField("sign", Fields.Signatures.State)
                    .AddField("sign", Fields.Signatures.WorkflowID)
                    .AddField("sign", Fields.Signatures.Resolution)
                    .AddField("sign", Fields.Signatures.Actual)
                    .AddField("sign", Fields.Signatures.s_OnBehalfOf)
                    .AddField("obof", Fields.Users.FullName, _aliasOnBehalfOfName)
                    .AddField("sign", Fields.Signatures.s_CredentialId)
                    .AddField("signType", Fields.SignatureTypes.Guid)
                    .AddField("signType", Fields.SignatureTypes.Name)
                    .AddField("signType", Fields.SignatureTypes.Description)
                    .AddField("u", Fields.Users.s_Guid, _aliasUserGuid)
                    .AddField("u", Fields.Users.FullName)
                    .AddField("signObj", SystemFields.ObjectId)
                    .AddField("signObj", SystemFields.ObjectGuid, _aliasObjectGuid)
                    .AddField("signObj", SystemFields.VersionNumber);

                getSignaturesQuery
                    .Where.AddTerm("sign", Fields.Signatures.ReferenceID, "=", readParameters.ReferenceId);
                getSignaturesQuery
                    .Where.AddTerm("signObj", SystemFields.ObjectId, "=", readParameters.ObjectId);

                // A positive version selects that exact version. For example, ObjectVersion 3 adds
                // VersionNumber = 3. Zero or a negative value instead selects the object row whose
                // FinalFlag is 1.
                if (readParameters.ObjectVersion > 0)
                    getSignaturesQuery.Where.AddTerm("signObj", SystemFields.VersionNumber, "=", readParameters.ObjectVersion);
                else
                    getSignaturesQuery.Where.AddTerm("signObj", SystemFields.FinalFlag, "=", 1);

                return getSignaturesQuery;
            }
        }

        private static List<SignatureDescription> ReadSignaturesFromQuery(SelectQueryBuilder getSignaturesQuery)
        {
            List<SignatureDescription> signatures = new List<SignatureDescription>();
            using (var queryReader = getSignaturesQuery.ExecuteReader())
            {
                // Column positions are resolved once, by column name or alias, before the row
                // loop. The aliased names must match the aliases given to AddField in
                // CreateGetSignaturesQuery.
                int pkFieldIndex = queryReader.GetFieldIndex(Fields.Signatures.PK);
                int typeGuidIndex = queryReader.GetFieldIndex(Fields.SignatureTypes.Guid);
                int typeNameFieldIndex = queryReader.GetFieldIndex(Fields.SignatureTypes.Name);
                int typeDescriprionIndex = queryReader.GetFieldIndex(Fields.SignatureTypes.Description);
                int dateFieldIndex = queryReader.GetFieldIndex(Fields.Signatures.SignatureDate);
                int userIdFieldIndex = queryReader.GetFieldIndex(Fields.Signatures.UserID);
                int userGuidFieldIndex = queryReader.GetFieldIndex(_aliasUserGuid);
                int userNameFieldIndex = queryReader.GetFieldIndex(Fields.Users.FullName);
                int referenceIdFieldIndex = queryReader.GetFieldIndex(Fields.Signatures.ReferenceID);
                int objectIdFieldIndex = queryReader.GetFieldIndex(SystemFields.ObjectId);
                int objectGuidIndex = queryReader.GetFieldIndex(_aliasObjectGuid);
                int versionNumberIndex = queryReader.GetFieldIndex(SystemFields.VersionNumber);
                int stateFieldIndex = queryReader.GetFieldIndex(Fields.Signatures.State);
                int workflowIdFieldIndex = queryReader.GetFieldIndex(Fields.Signatures.WorkflowID);
                int resolutionFieldIndex = queryReader.GetFieldIndex(Fields.Signatures.Resolution);
                int actualFieldIndex = queryReader.GetFieldIndex(Fields.Signatures.Actual);
                int onBehalOfFieldIndex = queryReader.GetFieldIndex(Fields.Signatures.s_OnBehalfOf);
                int onBehalOfNameFieldIndex = queryReader.GetFieldIndex(_aliasOnBehalfOfName);
                int credentialFieldIndex = queryReader.GetFieldIndex(Fields.Signatures.s_CredentialId);
                while (queryReader.Read())
                {
                    // The user GUID, the names, the type texts and the resolution are read with
                    // the NullableAsEmpty helpers, so NULLs from the left joins become empty
                    // values. Actual is stored as an integer, and any nonzero value becomes true:
                    // 1 maps to true and 0 maps to false. State is cast directly from its integer
                    // column to SignatureState.
                    SignatureDescription signature = new SignatureDescription()
                    {
                        Id = queryReader.GetInt32(pkFieldIndex),
                        TypeGuid = queryReader.GetGuid(typeGuidIndex),
                        TypeName = queryReader.GetNullableStringAsEmpty(typeNameFieldIndex),
                        TypeDescription = queryReader.GetNullableStringAsEmpty(typeDescriprionIndex),
                        Date = queryReader.GetDateTime(dateFieldIndex),
                        UserId = queryReader.GetInt32(userIdFieldIndex),
                        UserGuid = queryReader.GetGuidNullableAsEmpty(userGuidFieldIndex),
                        UserName = queryReader.GetNullableStringAsEmpty(userNameFieldIndex),
                        ReferenceId = queryReader.GetInt32(referenceIdFieldIndex),
                        ObjectId = queryReader.GetInt32(objectIdFieldIndex),
                        ObjectGuid = queryReader.GetGuid(objectGuidIndex),
                        ObjectVersion = queryReader.GetInt32(versionNumberIndex),
                        State = (SignatureState)queryReader.GetInt32(stateFieldIndex),
                        WorkflowId = queryReader.GetInt32(workflowIdFieldIndex),
                        Resolution = queryReader.GetNullableStringAsEmpty(resolutionFieldIndex),
                        Actual = queryReader.GetInt32(actualFieldIndex) != 0,
                        OnBehalfOf = queryReader.GetInt32(onBehalOfFieldIndex),
                        OnBehalfOfName = queryReader.GetNullableStringAsEmpty(onBehalOfNameFieldIndex),
                        CredentialId = queryReader.GetInt32(credentialFieldIndex)
                    };

                    signatures.Add(signature);
                }
            }

            return signatures;
        }

        /// <summary>
        /// Passed to ParameterGroupsGateway when the query is built; it is not used while rows are
        /// read.
        /// </summary>
        private readonly ClientSessionData _clientSession;
        /// <summary>
        /// Supplied already open by the caller. The built query executes on this gateway.
        /// </summary>
        private readonly DatabaseGateway _openedDatabaseGateway;

        /// <summary>
        /// Column aliases shared between the select list and the reader's index lookups; changing
        /// one of them on only one side breaks the lookup.
        /// </summary>
        private const string _aliasUserGuid = "UserGuid";
        private const string _aliasObjectGuid = "ObjectGuid";
        private const string _aliasOnBehalfOfName = "obofname";
    }
}
