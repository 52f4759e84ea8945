-- Credential views (av_AllCredentials, av_ActiveCredentials and their access-group views) rest on the
-- credential tables (Credentials, CredentialTargets, CredentialOwnerUsers, ...), which this schema
-- does not ship. The rebuild removes the credential views, so the code's view check
-- (CredentialAccessRightsManager) turns credentials off; the access-group views, which the
-- access-rights cache queries read in any case, are made with their columns and no rows.
DROP VIEW IF EXISTS dbo."av_ActiveCredentials" CASCADE;
DROP VIEW IF EXISTS dbo."av_AllCredentials" CASCADE;
DROP VIEW IF EXISTS dbo."av_ActiveCredentialAccessGroups" CASCADE;
DROP VIEW IF EXISTS dbo."av_AllCredentialAccessGroups" CASCADE;
CREATE VIEW dbo."av_AllCredentialAccessGroups" AS
SELECT 0 AS "UserID", 0 AS "ReferenceID", 0 AS "ConfigurationID", 0 AS "ObjectID", 0 AS "AccessGroupID",
	0 AS "CommandID", 0 AS "CommandEnabled", 0 AS "TargetType", LOCALTIMESTAMP AS "StartDate", LOCALTIMESTAMP AS "EndDate",
	0 AS "OnBehalfOf", 0 AS "CredentialID", 0 AS "AccessDirection", 0 AS "AccessTypeID", 0 AS "AccessRightPK"
WHERE FALSE;
CREATE VIEW dbo."av_ActiveCredentialAccessGroups" AS SELECT * FROM dbo."av_AllCredentialAccessGroups";
