/*
 * Exposes the settings an object export reads, mostly read-only flags and values, plus
 * ErrorMessages, whose getter hands out a mutable List that callers can add messages to.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Export.Objects
{
    public interface IExportDataSettings
    {
        ParameterGroupsGateway GroupsGateway { get; }

        bool IncludeAuthors { get; }

        bool SendVersionAndDates { get; }

        SendSignatureMode SendSignatures { get;  }

        bool IncludeObjectStages { get; }

        int SendWithStage { get; }

        bool VerifyLockState { get; }

        List<string> ErrorMessages { get;  }
    }
}
