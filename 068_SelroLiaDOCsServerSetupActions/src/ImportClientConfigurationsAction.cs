/*
 * Imports client configurations from one file through the client configurations gateway. The first
 * run reads the file and keeps the configurations the import returns. Any later run on the same
 * instance skips the file and writes each kept configuration again through
 * UpdateConfigurationData.
 */
using System.Collections.Generic;
using System.IO;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ImportClientConfigurationsAction : SetupAction
	{
		private readonly string _filePath;
		private List<ClientConfiguration> _configurations;

		public ImportClientConfigurationsAction(string filePath)
		{
			_filePath = filePath;
		}

		protected override void Run(DatabaseSession session)
		{
			var gateway = new ClientConfigurationsGateway(session.Database, DefaultSession);

			// A null list means this instance has not imported the file yet.
			if (_configurations == null)
			{
				using (Stream s = File.OpenRead(_filePath))
				{
					_configurations = gateway.Import(s, true, true);
				}
			}
			else
			{
				foreach (ClientConfiguration configuration in _configurations)
				{
					gateway.UpdateConfigurationData(configuration, 0);
				}
			}
		}

		public override string ActionComment => string.Format(Strings.Texts.ImportClientConfigurationsAction, Path.GetFileNameWithoutExtension(_filePath));
		public override bool Visible => false;
	}
}
