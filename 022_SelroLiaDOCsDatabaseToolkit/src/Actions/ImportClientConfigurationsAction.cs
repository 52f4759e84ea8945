/*
 * Imports client configurations from a file through ClientConfigurationsGateway. Behaviour depends
 * on whether the action has run before on the same instance. The first Run imports the file and
 * keeps the configurations the gateway returns. Each later Run writes those kept configurations
 * back with UpdateConfigurationData instead of reading the file again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Xml.Serialization;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Setup;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class ImportClientConfigurationsAction : SetupAction
	{

        #region Fields
        private string _filePath;
        /// <summary>
        /// Stays null until the first import. If the import returns null, the next Run imports the
        /// file again.
        /// </summary>
        private List<ClientConfiguration> _configurations;

        #endregion

        #region Constuctors
        public ImportClientConfigurationsAction(string filePath)
        {
            _filePath = filePath;
        }
        #endregion

        #region Methods
        protected override void Run(DatabaseSession session)
        {
            ClientConfigurationsGateway clientConfigurationGateway = new ClientConfigurationsGateway(session.Database, DefaultSession);
            // On the first run the file is only imported, and the method returns without updating
            // anything.
            if (_configurations == null)
            {
                using (Stream stream = File.OpenRead(_filePath))
                {
                    _configurations = clientConfigurationGateway.Import(stream, true);
                    return;
                }
            }
            foreach (var c in _configurations)
            {
                // Each configuration stored by the earlier import is updated with 0 as the second
                // argument.
                clientConfigurationGateway.UpdateConfigurationData(c, 0);
            }
            
        }

        public override string ToString()
        {
            return "Creating Client Configuration" + Path.GetFileNameWithoutExtension(_filePath);
        }

        #endregion

        #region Properties

        public override bool Visible
        {
            get { return false; }
        }
        #endregion

    }
}
