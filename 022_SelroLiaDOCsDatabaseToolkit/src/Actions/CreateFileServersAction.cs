/*
 * Registers each file storage from the local server configuration as a record in the file-servers
 * reference group. Run fetches the group with its name, default, place and address parameters,
 * then loads the configuration. It adds one record per storage, with the storage name as both name
 * and place, and this machine's name, plus the port unless it is 21322, as the address. At most
 * one record is marked default: the first storage flagged General, or the first storage when none
 * is flagged.
 */
using System.Linq;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class CreateFileServersAction : SetupAction
    {
        public CreateFileServersAction() { }

        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);
            ParameterGroup group = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.FileServers, true, true);

            ReferenceGateway referenceGateway = new ReferenceGateway(parameterGroupsGateway, group);

            ParameterInfo nameParam = group.Parameters.Find(FileServerFields.FileServerName);
            ParameterInfo defaultParam = group.Parameters.Find(FileServerFields.DefaultServer);
            ParameterInfo placeParam = group.Parameters.Find(FileServerFields.ServerPlaceAddress);
            ParameterInfo addressParam = group.Parameters.Find(FileServerFields.FileServerAddress);

            ServerConfiguration serverConfiguration = new ServerConfiguration();
            serverConfiguration.Load();

            bool generalMissing = true;

            // True when no storage is flagged General; in that case the first storage becomes the
            // default.
            bool trueFlagAssigned = serverConfiguration.Storages.FirstOrDefault(s => s.General == true) == null;

            foreach (ServerConfiguration.Storage storage in serverConfiguration.Storages)
            {
                ReferenceDataObject storageReference = new ReferenceDataObject();

                storageReference.Parameters.Add(new Parameter(nameParam.Key.Id, storage.Name));
                storageReference.Parameters.Add(new Parameter(placeParam.Key.Id, storage.Name));

                // For example, port 21000 on host SRV gives the address SRV:21000, while port
                // 21322 leaves just SRV.
                if (serverConfiguration.Port == 21322)
                    storageReference.Parameters.Add(new Parameter(addressParam.Key.Id, System.Environment.MachineName));
                else
                    storageReference.Parameters.Add(new Parameter(addressParam.Key.Id, string.Concat(System.Environment.MachineName, ":", serverConfiguration.Port)));

                // After the first default, generalMissing turns false, so later storages get false
                // even if they are also flagged General.
                bool defaultValue = generalMissing && (storage.General || trueFlagAssigned);
                storageReference.Parameters.Add(new Parameter(defaultParam.Key.Id, defaultValue));

                referenceGateway.AddRecord(storageReference);

                if (defaultValue)
                    generalMissing = false;
            }
        }

        public override string ToString()
        {
            return Properties.Resources.RegisteringFileStorage;
        }
    }
}
