/*
 * Holds a server-side application plugin whose settings live in a data object, with most
 * properties passing straight through to it. Reading AssemblyPath loads the assembly on demand. It
 * finds the file object by FileObjectId, picks a new folder under the plugins folder, gets the
 * head revision there, and caches the path once the file exists. ToServerSettings merges the
 * separately held configuration settings back into a copy of the data object.
 */
namespace SelroLia.DOCs.Model.Plugins.Applications
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.IO;

	using Configuration;

	using Data;

	using References.Files;
	using References.Macros;
	using ConfigurationUseType = SelroLia.DOCs.Model.Configuration.ConfigurationUseType;

	public class CommonApplication : Application
	{
		/// <summary>
		/// New instances get a fresh Guid here; loaded instances use the server's object instead.
		/// </summary>
		private readonly ApplicationDataObject _dataObject;
		/// <summary>
		/// Set only after the file is found on disk, so a null or empty value makes AssemblyPath
		/// load it again.
		/// </summary>
		private string _applicationPath;

		internal CommonApplication(ServerConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));

			_dataObject = new ApplicationDataObject
			{
				Guid = Guid.NewGuid(),
			};
		}

		internal CommonApplication(ServerConnection connection, ApplicationDataObject dataObject)
			: this(connection)
		{
			// Replaces the object built by the chained constructor, so the loaded Guid and fields
			// are kept.
			_dataObject = dataObject;

			// The two ConfigurationUseType enums are converted by their underlying value.
			ConfigurationUseType = (Configuration.ConfigurationUseType)dataObject.ConfigurationUseType;
			Configurations = dataObject.Configurations;
		}

		public ServerConnection Connection { get; private set; }

		public bool EventServiceApplication
		{
			get => _dataObject.EventServiceApplication;
			set => _dataObject.EventServiceApplication = value;
		}

		public Guid FileObjectId
		{
			get => _dataObject.FileObjectId;
			set
			{
				if (_dataObject.FileObjectId == value)
					return;

				_dataObject.FileObjectId = value;
				// Clearing the cache makes the next AssemblyPath read load the new file.
				_applicationPath = null;
			}
		}

		public List<Guid> Configurations { get; set; }

		public ConfigurationUseType ConfigurationUseType { get; set; }

		public override Guid Guid
		{
			get => _dataObject.Guid;
			protected set => _dataObject.Guid = value;
		}

		public override string Name
		{
			get => _dataObject.Name;
			set => _dataObject.Name = value;
		}

		public override string Description
		{
			get => _dataObject.Description;
			set => _dataObject.Description = value;
		}

		public override string AssemblyPath
		{
			get => string.IsNullOrEmpty(_applicationPath) ? LoadApplication() : _applicationPath;
			set
			{ }
		}

		private string LoadApplication()
		{
			// An id that does not resolve to a FileObject returns null and leaves the cache empty.
			if (new FileReference(Connection).Find(FileObjectId) is not FileObject fileObject)
				return null;

			var applicationPath = GetApplicationFolderPath(fileObject);
			fileObject.GetHeadRevision(applicationPath);

			// The path is returned even if no file exists there, but it is cached only when one
			// does.
			if (File.Exists(applicationPath))
				_applicationPath = applicationPath;

			return applicationPath;
		}

		private static string GetApplicationFolderPath(FileObject fileObject)
		{
			var connection = fileObject.Reference.Connection;
			var applicationName = fileObject.Name.Value.ToLower();
			var applicationNameWithoutExtension = Path.GetFileNameWithoutExtension(applicationName);
			string pluginsPath = CodeMacro.GetMacroPluginsFolderPath(connection);
			var pluginsDirectory = new DirectoryInfo(pluginsPath);
			var index = 1;
			string[] existsFolderNames = pluginsDirectory.GetDirectories().Select(pf => pf.Name.ToLower()).ToArray();
			var subfolderName = applicationNameWithoutExtension;

			// Names are compared in lower case. For Tool.dll, with tool and tool(1) present, the
			// loop tries tool(1) and then settles on tool(2).
			while (existsFolderNames.Contains(subfolderName))
			{
				subfolderName = $@"{applicationNameWithoutExtension}({index})";
				index++;
			}

			var applicationFolderPath = Path.Combine(pluginsPath, subfolderName);
			Directory.CreateDirectory(applicationFolderPath);

			// For example, this gives plugins/tool(2)/tool.dll.
			return Path.Combine(applicationFolderPath, applicationName);
		}

		public override bool ReadOnly => false;

		public override ApplicationType Type { get; } = ApplicationType.Common;

		internal ApplicationDataObject ToServerSettings()
		{
			// The configuration settings are held in properties, not in _dataObject, so they are
			// written onto the clone.
			var serverSettings = _dataObject.Clone();
			serverSettings.ConfigurationUseType = (Data.ConfigurationUseType)ConfigurationUseType;
			serverSettings.Configurations = Configurations;

			return serverSettings;
		} // ToServerSettings
	}
}
