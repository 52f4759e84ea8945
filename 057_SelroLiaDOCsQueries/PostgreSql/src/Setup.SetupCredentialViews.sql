-- Credential views (av_AllCredentials, av_ActiveCredentials and their access-group views) rest on the
-- credential tables (Credentials, CredentialTargets, CredentialOwnerUsers, ...), which this schema
-- does not ship. The rebuild removes any such views, so the code's view check turns credentials off.
DROP VIEW IF EXISTS dbo.av_ActiveCredentialAccessGroups CASCADE;
DROP VIEW IF EXISTS dbo.av_AllCredentialAccessGroups CASCADE;
DROP VIEW IF EXISTS dbo.av_ActiveCredentials CASCADE;
DROP VIEW IF EXISTS dbo.av_AllCredentials CASCADE;
