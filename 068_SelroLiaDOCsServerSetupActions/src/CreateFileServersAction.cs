/*
 * Registers each file storage listed in the loaded file server configuration as a record of the
 * FileServers system parameter group. Run looks up four of the group's parameters: name, default
 * flag, network place and address. It then builds one reference record per storage, taking the
 * address from the machine name and the configured port. At most one record is marked as default.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Регистрация файловых хранилищ в базе данных
    /// </summary>
    /// <remarks>
    /// Если вы его запустите несколько раз, никакой проблемы не возникнет, но в последующем, вероятно, возникнет ряд ошибок со стороны клиента, например отсутствие типов.
    /// </remarks>
    public class CreateFileServersAction : SetupAction
    {
        protected override void Run(DatabaseSession session)
        {
            var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);
            var parameterGroup = gateway.GetParameterGroup(SystemParameterGroups.FileServers, true, true, true, true);

            var referencesGateway = new ReferenceGateway(gateway, parameterGroup);

            var parameterName = parameterGroup.Parameters.Find(FileServerFields.FileServerName);
            var parameterIsDefault = parameterGroup.Parameters.Find(FileServerFields.DefaultServer);
            var parameterNetworkPlace = parameterGroup.Parameters.Find(FileServerFields.ServerPlaceAddress);
            var parameterFileHostPath = parameterGroup.Parameters.Find(FileServerFields.FileServerAddress);

            var configuration = new FileServerConfiguration();
            configuration.Load();

            var dafaultSet = true;
            // True when no storage is General; in that case the first storage in the list becomes
            // the default instead.
            var noGeneralStorages = configuration.Storages.FirstOrDefault(s => s.General) == null;
            foreach (var s in configuration.Storages)
            {
                var referenceData = new ReferenceDataObject();
                referenceData.Parameters.Add(new Parameter(parameterName.Key.Id, s.Name));
                referenceData.Parameters.Add(new Parameter(parameterNetworkPlace.Key.Id, s.Name));

                // With port 21322 the address is the bare machine name; any other port is
                // appended, e.g. port 8080 on host SRV gives "SRV:8080".
                if (configuration.Port == 21322)
                    referenceData.Parameters.Add(new Parameter(parameterFileHostPath.Key.Id, Environment.MachineName));
                else
                    referenceData.Parameters.Add(
                        new Parameter(parameterFileHostPath.Key.Id, Environment.MachineName + ":" + configuration.Port));
                // dafaultSet stays true until one default has been written, so no later storage is
                // marked default. Example: storages A, B(General), C(General) mark only B; with no
                // General storage, A is marked.
                var isDefault = dafaultSet && (s.General || noGeneralStorages);
                referenceData.Parameters.Add(new Parameter(parameterIsDefault.Key.Id, isDefault));

                referencesGateway.AddRecord(referenceData);
                if (isDefault)
                    dafaultSet = false;
            }
        }

        public override string ActionComment
        {
            get { return Texts.RegisteringFileStorage; }
        }
    }
}
