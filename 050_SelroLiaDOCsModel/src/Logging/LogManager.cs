/*
 * Entry point to the logging sub-managers of one server connection, plus a process-wide registry
 * of log fields. Each sub-manager is created on the first read of its property and then reused,
 * and all of them share this connection. The static constructor seeds the registry with five
 * standard fields before any static member runs. RegisterField adds more fields keyed by
 * FieldName, and FindField looks them up.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Logging.Search;
using SelroLia.DOCs.Model.References.Files.FileHistory;

namespace SelroLia.DOCs.Model.Logging
{
    public sealed class LogManager
    {
        internal LogManager(ServerConnection connection)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public ServerConnection Connection { get; }

        private UpdatesLogManager _updatesLog;
        /// <summary>
        /// The first read creates the manager through ??, and later reads return the cached
        /// instance; the other sub-manager properties below follow the same pattern.
        /// </summary>
        public UpdatesLogManager UpdatesLog => _updatesLog ?? (_updatesLog = new UpdatesLogManager(Connection));
        
        private SessionsLogManager _sessionsLog;
        public SessionsLogManager SessionsLog => _sessionsLog ?? (_sessionsLog = new SessionsLogManager(Connection));

        private StagesLogManager _stagesLog;
        public StagesLogManager StagesLog => _stagesLog ?? (_stagesLog = new StagesLogManager(Connection));

        private AccessesLogManager _accessesLog;
        public AccessesLogManager AccessesLog => _accessesLog ?? (_accessesLog = new AccessesLogManager(Connection));

        private StructureLogManager _structureLog;
        public StructureLogManager StructureLog => _structureLog ?? (_structureLog = new StructureLogManager(Connection));

        private DataLogManager _dataLog;
        public DataLogManager DataLog => _dataLog ?? (_dataLog = new DataLogManager(Connection));

        private ImportLogManager _importLog;
        public ImportLogManager ImportLog => _importLog ?? (_importLog = new ImportLogManager(Connection));

		private ExportLogManager _exportLog;
		public ExportLogManager ExportLog => _exportLog ?? (_exportLog = new ExportLogManager(Connection));

		private CleanLogHistoryManager _cleanLogHistory;
		public CleanLogHistoryManager CleanLogHistory => _cleanLogHistory ?? (_cleanLogHistory = new CleanLogHistoryManager(Connection));

		private MacroRunLogManager _macroRunLog;
		public MacroRunLogManager MacroRunLog => _macroRunLog ?? (_macroRunLog = new MacroRunLogManager(Connection));

		private FileHistoryLoader _downloadsLog;
		/// <summary>
		/// The downloads log is served by a FileHistoryLoader built on the same connection.
		/// </summary>
		public FileHistoryLoader DownloadsLog => _downloadsLog ?? (_downloadsLog = new FileHistoryLoader(Connection));

		private ImportDataLogManager _importDataLog;
		public ImportDataLogManager ImportDataLog => _importDataLog ?? (_importDataLog = new ImportDataLogManager(Connection));
		
        /// <summary>
        /// Static, so registrations are shared by every LogManager and connection in the process;
        /// keys use the default ordinal, case-sensitive string comparison.
        /// </summary>
        private static readonly Dictionary<string, LogField> _fields = new Dictionary<string, LogField>();
        
		static LogManager()
        {
            RegisterField(LogFields.Id);
            RegisterField(LogFields.EventTime);
            RegisterField(LogFields.User);
            RegisterField(LogFields.ClientView);
            RegisterField(LogFields.Host);
        }

        public static bool RegisterField(LogField field)
        {
            // A null field, or a name that is already registered, returns false and keeps the
            // first registration. For example, a second field named like LogFields.Id leaves the
            // original in place.
            if (field == null || _fields.ContainsKey(field.FieldName))
            {
                return false;
            }

            _fields.Add(field.FieldName, field);

            return true;
		}

	    public static LogField FindField(string fieldName)
	    {
		    // Returns null for unknown names; a null fieldName makes TryGetValue throw
		    // ArgumentNullException.
		    return _fields.TryGetValue(fieldName, out LogField field)
			    ? field
			    : null;
	    }
    }
}
