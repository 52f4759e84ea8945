/*
 * Describes PostgreSQL capabilities for the gateway: fixed size limits, feature flags gated on the
 * server version, and preprocessor variables. ReloadDatabaseVariables probes the server once for
 * the Postgres Pro functions and stores the detected server type in SystemVariables. The
 * PostgreServerType property and GetPreprocessorVariables then read that type, so until the reload
 * succeeds they report plain PostgreSql.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.PostgreSQL;

public sealed class PostgreSqlFeatures : DatabaseFeatures
{
    public const string CaseInsensitiveCollationName = "dbo.CASE_INSENSITIVE_COLLATION";

    /// <summary>
    /// The key under which the uppercased server type name is published in the preprocessor
    /// variables.
    /// </summary>
    public const string Variable_PostgreServerType = "POSTGRE_SERVER_TYPE";

    public PostgreSqlFeatures(DatabaseGateway databaseGateway) : base(databaseGateway)
    {
    }

    /// <summary>
    /// Leaves 1024 characters of the maximum query text length for the rest of the statement.
    /// </summary>
    public override int MaxInsertPlainValueSize => MaxQueryTextLength - 1024;

    /// <summary>
    /// 0x7fff is 32767.
    /// </summary>
    public override int MaxQueryParameters => 0x7fff;

    public override int MaxQueryTextLength => MaxPlatformQueryTextLength;

    public override int MaxRecursion => 0x7fff;

    /// <summary>
    /// 0x680 is 1664.
    /// </summary>
    public override int MaxColumnsInSelectCount => 0x680;

    public override Dictionary<String, Object> GetPreprocessorVariables(String databaseName = "")
    {
        Dictionary<String, Object> dictionary = base.GetPreprocessorVariables(databaseName);
        Version serverVersion = DatabaseGateway.ServerVersion;

        // IS_FSTEC_CERTIFIED is set to true only for Postgres Pro at or above V1041, or for the
        // Enterprise type at or above V1033. In every other case the entry is left as the base
        // class returned it.
        if ((PostgreServerType == PostgreServerType.PostgresPro && serverVersion >= DatabaseVersions.PostgteSql.V1041) ||
            (PostgreServerType == PostgreServerType.PostgresProEnterprise && serverVersion >= DatabaseVersions.PostgteSql.V1033))
            dictionary["IS_FSTEC_CERTIFIED"] = true;
        
        // For example, PostgresProEnterprise is published as "POSTGRESPROENTERPRISE".
        dictionary[Variable_PostgreServerType] = PostgreServerType.ToString().ToUpper();
        
        return dictionary;
    }
    /// <summary>
    /// Falls back to PostgreSql when SystemVariables is null or is not PostgreSqlSystemVariables,
    /// which is the case before ReloadDatabaseVariables has stored a value.
    /// </summary>
    public PostgreServerType PostgreServerType => (SystemVariables as PostgreSqlSystemVariables)?.PostgreServerType ?? PostgreServerType.PostgreSql;

    /// <summary>
    /// Each IsSupported flag compares the live server version with a DatabaseVersions constant, so
    /// a flag flips once the server reaches that version.
    /// </summary>
    public override bool IsSupported_DropIfExists => DatabaseGateway.ServerVersion >= DatabaseVersions.PostgteSql.V96;

    public override bool IsSupported_AlterIfExists => DatabaseGateway.ServerVersion >= DatabaseVersions.PostgteSql.V96;

    public override bool IsSupported_IncludeInIndexes => DatabaseGateway.ServerVersion >= DatabaseVersions.PostgteSql.V11;

    public override bool IsSupported_Sequences => DatabaseGateway.ServerVersion >= DatabaseVersions.PostgteSql.V95;

    public override bool IsSupported_TypedSequences => DatabaseGateway.ServerVersion >= DatabaseVersions.PostgteSql.V10;

    public override bool IsSupported_SequencesReset => DatabaseGateway.ServerVersion >= DatabaseVersions.PostgteSql.V95;

    public override bool IsSupported_FieldDefaultValueFromSequence => DatabaseGateway.ServerVersion >= DatabaseVersions.PostgteSql.V95;

    public override bool IsSupported_VirtualColumns => DatabaseGateway.ServerVersion >= DatabaseVersions.PostgteSql.V12;

    public override bool IsSupported_IndexesOnExpressions => DatabaseGateway.ServerVersion >= DatabaseVersions.PostgteSql.V96;

    public override bool IsSupported_CaseInsensitiveCollation => DatabaseGateway.ServerVersion >= DatabaseVersions.PostgteSql.V12;

    public override void ReloadDatabaseVariables(String databaseName = "")
    {
        // The method works at most once: it returns early when the variables are already loaded or
        // the connection is not open, so a closed connection defers detection to a later call.
        if (SystemVariables != null || DatabaseGateway.Connection.State != ConnectionState.Open)
            return;

        var postgreSystemVariables = new PostgreSqlSystemVariables
        {
            PostgreServerType = PostgreServerType.PostgreSql,
            ServerEdition = DatabaseGateway.Connection.ServerVersion,
        };

        // Queries pg_proc for functions named pgpro_version and pgpro_edition. pgpro_edition() is
        // called only when both functions exist, and "enterprise" is compared without regard to
        // case.
        var hasVersionProc = DatabaseGateway.ExecuteScalar("select exists (select * from pg_proc where proname = 'pgpro_version' );").GetBooleanValue();
        var hasEditionProc = DatabaseGateway.ExecuteScalar("select exists (select * from pg_proc where proname = 'pgpro_edition' );").GetBooleanValue();
        var isEnterpriseEdition = false;
        if (hasVersionProc && hasEditionProc)
            isEnterpriseEdition = String.Equals(DatabaseGateway.ExecuteScalar("select pgpro_edition();").GetStringValue(), "enterprise", StringComparison.OrdinalIgnoreCase);

        // With neither function, or with only pgpro_version, the type stays PostgreSql. With
        // pgpro_edition present the type is PostgresPro, and it becomes Enterprise only when both
        // functions exist and the edition reads "enterprise".
        if (hasEditionProc)
            postgreSystemVariables.PostgreServerType = isEnterpriseEdition ? PostgreServerType.PostgresProEnterprise : PostgreServerType.PostgresPro;

        // The assignment comes last, so if any probe throws, SystemVariables stays null and a
        // later call tries again.
        SystemVariables = postgreSystemVariables;
    }
}
