/*
 * Creates a reference record for the file conversion service's configured user during setup. Run
 * looks up a fixed reference parameter group by Guid, finds its name parameter and a fixed class,
 * and builds a record that carries the user as the name value. The record is added only when the
 * uniqueness check finds no match. Run returns without change when no user is configured, when the
 * group is missing, or when a matching record already exists.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.FileConversionServiceConfig;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class CreateConversionServiceInstanceObjectAction : SetupAction
    {
        private readonly FileConversionServiceConfiguration _configuration;

        public CreateConversionServiceInstanceObjectAction(FileConversionServiceConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// These fixed Guids identify the reference, its name parameter and the class; Run resolves
        /// them to numeric ids each time it runs.
        /// </summary>
        private readonly Guid _fileConversionInstanceReference = new Guid("36c73d8a-6814-47d3-9937-1d5626717630");
        private readonly Guid _nameParameterGuid = new Guid("4e773502-a337-405f-9b1f-c0d15cbf7d72");
        private readonly Guid _classGuid = new Guid("8afb114c-0277-4d4d-a3f1-6f9d41ea2d67");

        protected override void Run(DatabaseSession session)
        {
            // A null or empty User skips the whole action before any database access.
            if (string.IsNullOrEmpty(_configuration.User))
                return;

            var groupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);
            var parameterGroup = groupsGateway.GetParameterGroup(_fileConversionInstanceReference, true, true, true, true);

            if (parameterGroup == null)
                return;

            var nameParameter = parameterGroup.Parameters.Find(_nameParameterGuid);
            // GetClassID yields 0 when the class is not found, and the record is then built with
            // ClassId 0.
            var classID = GetClassID(parameterGroup, groupsGateway, _classGuid);

            var fileConversionObject = new Data.ReferenceDataObject
            {
                ClassId = classID,
                Parameters = new List<Parameter>
                {
                    new Parameter(nameParameter.Key.Id, _configuration.User)
                }
            };

            var referenceGateway = new ReferenceGateway(groupsGateway, parameterGroup);
            // A non-null result from CheckUnique is taken to mean that a matching record exists,
            // which keeps reruns from adding the same user twice.
            if (referenceGateway.CheckUnique(fileConversionObject) != null)
                return;

            referenceGateway.AddRecord(fileConversionObject);
        }

        /// <summary>
        /// Loads the classes of the reference and returns the Id of the one whose Guid equals
        /// classId, or 0 when none matches.
        /// </summary>
        private static int GetClassID(ParameterGroup group, ParameterGroupsGateway groupsGateway, Guid classId)
        {
            var classID = 0;
            var classGateway = new ClassesGateway(groupsGateway);
            var classes = classGateway.GetReferenceClasses(group.Key.Id, true, false);

            try
            {
                var conversionClass = classes.Classes.Find(ClassObject => ClassObject.Key.Guid == classId);
                if (conversionClass != null)
                    classID = conversionClass.Key.Id;
            }
            catch (ArgumentNullException)
            {
                // When the lookup throws ArgumentNullException, the result falls back to 0, just
                // as when no class matches.
                classID = 0;
            }

            return classID;
        }

        public override string ActionComment => Strings.Texts.CreateConversionServiceInstanceObjectAction;
    }
}
