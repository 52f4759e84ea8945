/*
 * Maps a log manager type to the object that reads that log, so callers choose a log by enum value
 * rather than by naming a concrete gateway. Each arm only constructs the reader, and any unlisted
 * type throws NotSupportedException carrying the enum's name.
 */
using System;
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
    public static class LogReader
    {
        /// <summary>
        /// Settings pass through unchanged except for Data, which receives them cast with as, so
        /// settings of any other type arrive there as null. FilesHistory goes through a new
        /// FileReferenceGateway, which creates the file-history reader from the settings.
        /// </summary>
        public static PageReader<DynamicDataTable> Create(LogManagerType type, LogLoadSettings settings,
            DatabaseGateway database, ClientSessionData session)
        {
            return type switch
            {
                LogManagerType.Access => new AccessesLogReadGateway(settings, database, session),
                LogManagerType.Data => new DataLogReadGateway(settings as DataLogLoadSettings, database, session),
                LogManagerType.FilesHistory => new FileReferenceGateway(database, session).CreateFileHistoryReader(settings),
                LogManagerType.Process => new ProcessLogReader(settings, database, session),
                LogManagerType.Session => new SessionsLogReadGateway(settings, database, session),
                LogManagerType.Stage => new StagesLogReadGateway(settings, database, session),
                LogManagerType.Structure => new StructureLogReadGateway(settings, database, session),
                LogManagerType.Update => new UpdatesLogReadGateway(settings, database, session),
                LogManagerType.SoapHistory => new WebServiceLogReader(settings, database, session),
                LogManagerType.Deletions => new CleanLogHistoryGateway(settings, database, session),
                LogManagerType.MasterServer => new MasterServerLogReader(settings, database, session),
                LogManagerType.Synchronization => new SyncDataLogReader(settings, database, session),
                LogManagerType.MacroRun => new MacroRunLogGateway(settings, database, session),
                LogManagerType.Import => new ImportDataLogGateway(settings, database, session),
                _ => throw new NotSupportedException(type.EnumToString()),
            };
        }

        /// <summary>
        /// Overload without settings that returns a LogGateway instead of a page reader; only
        /// SoapHistory is handled, and every other type throws NotSupportedException.
        /// </summary>
        public static LogGateway Create(LogManagerType type, DatabaseGateway database, ClientSessionData session)
        {
            return type switch
            {
                LogManagerType.SoapHistory => new WebServicesLogGateway(database, session),
                _ => throw new NotSupportedException(type.EnumToString()),
            };
        }
    }
}
