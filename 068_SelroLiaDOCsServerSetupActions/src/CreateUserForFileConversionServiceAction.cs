/*
 * Adds a user record for the file conversion service to the Users reference, unless CheckUnique
 * reports a matching record. Run loads the Users and User parameters groups and throws if either
 * is missing. It finds the login, short name, last name and password parameters in the second
 * group and the full name parameter in the first, using fixed Guids. The first four receive the
 * configured user name, and the password is added only when it is not blank. GetClassID supplies
 * the class id before the uniqueness check decides whether AddRecord runs.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.FileConversionServiceConfig;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class CreateUserForFileConversionServiceAction : SetupAction
    {
        private readonly FileConversionServiceConfiguration _configuration;
        /// <summary>
        /// Run reads Key from each lookup made with these Guids without a null check, so every one
        /// of these parameters must exist in its group.
        /// </summary>
        private readonly Guid _shortNameParameterGuid = new Guid("00e19b83-9889-40b1-bef9-f4098dd9d783");
        private readonly Guid _lastNameParameterGuid = new Guid("76a97c36-f2d6-49ad-abb0-f5fdc91c071b");
        private readonly Guid _fullNameParameterGuid = new Guid("beb2d7d1-07ef-40aa-b45b-23ef3d72e5aa");
        private readonly Guid _passwordParameterGuid = new Guid("5aac6ba5-4178-4d24-9ed1-ce1836ad112d");

        /// <summary>
        /// Guid of the class assigned to the new record. If no class of the Users group has it,
        /// GetClassID returns 0 and that becomes the ClassId.
        /// </summary>
        private readonly Guid _userClassGuid = new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8");
        public CreateUserForFileConversionServiceAction(FileConversionServiceConfiguration configuration)
        {
            _configuration = configuration;
        }

        protected override void Run(DatabaseSession session)
        {
            //Получаем группу "Пользователи":
            ParameterGroupsGateway gateway = new ParameterGroupsGateway(session.Database, DefaultSession);
            // Both group lookups throw the same UsersReferenceNotImported message, so a missing
            // User parameters group is reported the same way as a missing Users group.
            ParameterGroup usersGroup = gateway.GetParameterGroup(SystemParameterGroups.Users, true, true, true, true) ??
                                        throw new InvalidOperationException(Strings.Texts
                                            .UsersReferenceNotImported);
            
            ParameterGroup userParametersGroup = gateway.GetParameterGroup(SystemParameterGroups.UserParameters, true, true, true, true);
            if (userParametersGroup == null)
            {
                throw new InvalidOperationException(Strings.Texts.UsersReferenceNotImported);
            }
            
            // параметры "Вход", "Имя", "Фамилия", "Пароль" из группы "Параметры пользователя".
            var loginParam = userParametersGroup.Parameters.Find(SystemObjects.LoginField);
            var shortNameParam = userParametersGroup.Parameters.Find(_shortNameParameterGuid);
            var lastNameParam = userParametersGroup.Parameters.Find(_lastNameParameterGuid);
            var passwordParam = userParametersGroup.Parameters.Find(_passwordParameterGuid);
            
            // параметр "Полное имя" из группы "Пользователи"
            var fullNameParam = usersGroup.Parameters.Find(_fullNameParameterGuid);
                
            // Login, short name, last name and full name all take the same configured user name.
            // The capacity of 4 covers these, and a password makes a fifth entry.
            var userObject = new ReferenceDataObject
            {
                Parameters = new List<Parameter>(4)
                {
                    new Parameter(loginParam.Key.Id, _configuration.User),
                    new Parameter(shortNameParam.Key.Id, _configuration.User),
                    new Parameter(lastNameParam.Key.Id, _configuration.User),
                    new Parameter(fullNameParam.Key.Id, _configuration.User),
                }
            };
            
            // An empty or whitespace-only password leaves the password parameter out of the record
            // entirely.
            if (!string.IsNullOrWhiteSpace(_configuration.Password))
            {
                userObject.Parameters.Add(new Parameter(passwordParam.Key.Id, _configuration.Password));
            }


            var classId = GetClassID(usersGroup, gateway, _userClassGuid);
            userObject.ClassId = classId;
            
            ReferenceGateway referenceGateway = new ReferenceGateway(gateway, usersGroup);
            
            // Проверяем а надо ли создавать нового пользователя...
            if(referenceGateway.CheckUnique(userObject)!= null)
            {
                return;
            }
            
            //Добавляем пользователя
            referenceGateway.AddRecord(userObject);
        }
        
        /// <summary>
        /// Reads the group's reference classes through ClassesGateway and returns the Id of the
        /// class whose Guid equals classId. It returns 0 when none matches or when
        /// ArgumentNullException is thrown. Example: classes with Ids 5 and 12, where 12 carries
        /// classId, give 12.
        /// </summary>
        private static int GetClassID(ParameterGroup group, ParameterGroupsGateway groupsGateway, Guid classId)
        {
            int result = 0;

            ClassesGateway classesGateway = new ClassesGateway(groupsGateway);
            ReferenceClassesInfo referenceClassesInfo = classesGateway.GetReferenceClasses(
                group.Key.Id,
                true,
                false);

            try
            {
                ClassObject userClass =
                    referenceClassesInfo.Classes.Find(ClassObject => ClassObject.Key.Guid == classId);

                if (userClass != null)
                {
                    result = userClass.Key.Id;
                }
            }
            catch (ArgumentNullException)
            {
                result = 0;
            }

            return result;
        }



        public override string ActionComment 
        {
            get { return Strings.Texts.CreateUserForFileConversionServiceAction; }
        }
    }
}
