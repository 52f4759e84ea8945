/*
 * Describes a server task action that runs a macro. It is serialized to XML as the macro GUID,
 * entry point and data, while the connection and macro object are left out. The macro is found
 * lazily by GUID on the connection and cached. Changing the GUID or the connection drops the
 * cache. After deserialization, OnDeserialized supplies the connection.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification.ServerTasks.Handlers
{
	public class MacroTaskAction : TaskAction
	{
		public MacroTaskAction()
		{
		}

		[Obsolete("Use MacroTaskAction(ServerConnection connection, Guid macroGuid, string entryPoint = null)")]
		public MacroTaskAction(Guid macroGuid, string entryPoint = null)
		: this(ServerGateway.Connection, macroGuid, entryPoint)
		{
		}

		public MacroTaskAction(ServerConnection connection)
		{
			_connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public MacroTaskAction(ServerConnection connection, Guid macroGuid, string entryPoint = null)
		: this(connection)
		{
			MacroGuid = macroGuid;
			EntryPoint = entryPoint;
		}

		public MacroTaskAction(References.Macros.Macro macro, string entryPoint = null)
		{
			if (macro is null)
				throw new ArgumentNullException(nameof(macro));

			_connection = macro.Reference.Connection;
			Macro = macro;
			EntryPoint = entryPoint;
		}

		[XmlIgnore]
		public ServerConnection Connection
		{
			get => _connection;
			set
			{
				if (_connection == value)
					return;

				_macro = null;
				_connection = value;
			}
		}

		[XmlAttribute]
		public Guid MacroGuid
		{
			get => _macroGuid;
			set
			{
				if (_macroGuid == value)
					return;

				_macroGuid = value;
				_macro = null;
			}
		}

		[XmlIgnore]
		public References.Macros.Macro Macro
		{
			get
			{
				// Looks the macro up again when nothing is cached or the cached object is no
				// longer actual. With an empty GUID no lookup happens.
				if (_macro is null || _macro.IsNotActual)
				{
					if (_macroGuid != Guid.Empty)
						_macro = _connection.References.Macros.Find(_macroGuid);
				}

				return _macro;
			}
			set
			{
				if (_macro == value)
					return;

				_macro = value;

				// Setting null clears the GUID. Setting a macro copies its GUID and switches to
				// its connection, so a later lookup finds the same macro.
				if (_macro is null)
					_macroGuid = Guid.Empty;
				else
				{
					_macroGuid = _macro.Guid;
					_connection = _macro.Reference.Connection;
				}
			}
		}

		[XmlAttribute]
		[DefaultValue(null)]
		public string EntryPoint
		{
			get => _entryPoint;
			// An empty string is stored as null, so with DefaultValue(null) the attribute is left
			// out of the XML.
			set => _entryPoint = !String.IsNullOrEmpty(value) ? value : null;
		}

		[XmlElement]
		[DefaultValue(null)]
		public string Data { get; set; }

		public override string Name => Macro?.Name ?? Texts.UnknownEventHandler;

		public override TaskActionResult Execute(Macros.MacroContext context)
		{
			if (Macro is null)
				return new TaskActionResult(Texts.UnknownEventHandler, false);

			var result = Macro.Run(context, EntryPoint);

			// Any completed run counts as success. A null return from the macro gives a null
			// Result.
			return new TaskActionResult(result?.ToString(), true);
		}

		protected override void OnDeserialized(ServerConnection connection)
		{
			// The connection is not serialized, so it must be set here before Macro can be
			// resolved.
			_connection = connection;
		}

		private ServerConnection _connection;
		private References.Macros.Macro _macro;
		private Guid _macroGuid;
		private string _entryPoint;
	}
}
