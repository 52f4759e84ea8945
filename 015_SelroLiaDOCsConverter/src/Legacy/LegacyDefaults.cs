/*
 * Fills the legacy tables with their full set of defaults, but only when the inherited Created
 * flag is true. CreateDefaults first inserts two message header groups with
 * SourceImport.intoExisting and deletes several existing entries. It then creates one helper
 * object per group on the shared _database and calls each one's CreateDefaults in a fixed
 * sequence. The helpers pass nothing to one another except the database they all write to. If
 * Created is false, the method writes and deletes nothing.
 */
using System;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.OldDatabaseMetods;

namespace SelroLia.DOCs.Converter.Legacy
{
    /// <summary>
    /// Adds only two constructors that forward to LegacyGroups, plus a CreateDefaults override that
    /// drives the defaults of every other group class. The _database field it hands to those
    /// classes is inherited.
    /// </summary>
    internal class LegacyDefaults : LegacyGroups
    {
        #region Конструкторы
        /// <summary>
        /// Конструктор класса LegacyDefaults
        /// <param name="database">Подключение к базе данных</param>
        /// </summary>
        public LegacyDefaults(DatabaseGateway database) : base(database) { }

        /// <summary>
        /// Конструктор класса LegacyDefaults
        /// <param name="DestinationDatabaseSession">Шлюз базы данных</param>
        /// 3.3.3 Переход на DatabaseSession
        /// </summary>
        public LegacyDefaults(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }
        #endregion
        #region Открытие, закрытие таблицы, создание данных по умолчанию

        /// <summary>
        /// Создает и заполняет таблицы по умолчанию
        /// </summary>
        public override void CreateDefaults()
        {
            // This flag guards the whole method. When it is false, none of the per-group
            // CreateDefaults calls below run, and this includes Keys_CRM.
            if (Created)
            {
                //Заголовки 
                Insert(new LegacyGroup(OldGroupsGuid.MessageInfo, SystemParameterGroups.Messages, 
                    SystemParameterGroups.Messages, 0, SourceImport.intoExisting));
                // Unlike the first header group, this one has different GUIDs in its first and
                // second positions. Both share SystemParameterGroups.Messages as the third
                // argument and SourceImport.intoExisting.
                Insert(new LegacyGroup(new Guid("65897E1D-CFF8-48E5-9C64-0F4E9F580736"), 
                    new Guid("2EE8C4D0-5095-4E21-A2F5-04902DBCE244"), SystemParameterGroups.Messages, 
                    0, SourceImport.intoExisting));

                //удаляем параметры подтверждения изменений, они впредь должны быть выключены
                Delete(OldGroupsGuid.ChangingNotice, OldGroupsGuid.ChangingNotice);

                // The three-key Delete narrows the match to one entry under
                // OldGroupsGuid.Accounts_CRM, while the two-key form above matches by two keys
                // only.
                Delete(OldGroupsGuid.Accounts_CRM, OldGroupsGuid.Accounts_CRM, new Guid("29D98631-8D3E-4DB1-B81E-EB37435A0C80"));
                // Both Accounts_CRM deletes run before Accounts_CRM.CreateDefaults further down.
                // Any row that later call inserts is therefore not removed by these deletes during
                // the same pass.
                Delete(OldGroupsGuid.Accounts_CRM, new Guid("00000000-0000-0000-0000-000000000000"), new Guid("00000000-0000-0000-0000-000000000000"));

                // Each helper below is built on the same _database, used for one CreateDefaults
                // call and then dropped. No try/catch surrounds these calls, so an exception in
                // one stops every helper after it.
                LD_Document tmpDocuments = new LD_Document(_database);
                tmpDocuments.CreateDefaults();

                LD_FileServer tmpFileServer = new LD_FileServer(_database);
                tmpFileServer.CreateDefaults();

                DocTypes tmpDocTypes = new DocTypes(_database);
                tmpDocTypes.CreateDefaults();

                LD_Professions tmpLDProfessions = new LD_Professions(_database);
                tmpLDProfessions.CreateDefaults();

                LD_OfficeDocuments tmpLDOfficeDocuments = new LD_OfficeDocuments(_database);
                tmpLDOfficeDocuments.CreateDefaults();

                LD_ProcessingModes tmpCreateDefaults = new LD_ProcessingModes(_database);
                tmpCreateDefaults.CreateDefaults();

                LD_TechnologicalOperations tmpTechnologicalOperations = new LD_TechnologicalOperations(_database);
                tmpTechnologicalOperations.CreateDefaults();

                LD_BomSections tmpBomSections = new LD_BomSections(_database);
                tmpBomSections.CreateDefaults();

                LD_Drafts tmpDrafts = new LD_Drafts(_database);
                tmpDrafts.CreateDefaults();

                LD_Posts tmpPosts = new LD_Posts(_database);
                tmpPosts.CreateDefaults();

                LD_Nomenclature tmpNomenclature = new LD_Nomenclature(_database);
                tmpNomenclature.CreateDefaults();

                LD_Materials tmpMaterials = new LD_Materials(_database);
                tmpMaterials.CreateDefaults();

                LD_TP tmpLD_TP = new LD_TP(_database);
                tmpLD_TP.CreateDefaults();

                LD_StructuralUnits tmpStructuralUnits = new LD_StructuralUnits(_database);
                tmpStructuralUnits.CreateDefaults();

                Agreement_CRM_trial tmpAgreement = new Agreement_CRM_trial(_database);
                tmpAgreement.CreateDefaults();

                Agreement_CRM tmpAgreement_CRM = new Agreement_CRM(_database);
                tmpAgreement_CRM.CreateDefaults();

                City tmpCity = new City(_database);
                tmpCity.CreateDefaults();

                Actions tmpActions = new Actions(_database);
                tmpActions.CreateDefaults();

                Companies_CRM tmpCompanies_CRM = new Companies_CRM(_database);
                tmpCompanies_CRM.CreateDefaults();

                Interests_CRM tmpInterests_CRM = new Interests_CRM(_database);
                tmpInterests_CRM.CreateDefaults();

                Contact_CRM tmpContact_CRM = new Contact_CRM(_database);
                tmpContact_CRM.CreateDefaults();

                Partners_CRM tmpPartners_CRM = new Partners_CRM(_database);
                tmpPartners_CRM.CreateDefaults();

                Sellers_CRM tmpSeller_CRM = new Sellers_CRM(_database);
                tmpSeller_CRM.CreateDefaults();

                Holdings_CRM tmpHolding_CRM = new Holdings_CRM(_database);
                tmpHolding_CRM.CreateDefaults();

                Distributors tmpDistributors = new Distributors(_database);
                tmpDistributors.CreateDefaults();

                BuisinessProposal_CRM tmpBuisinessProposal_CRM = new BuisinessProposal_CRM(_database);
                tmpBuisinessProposal_CRM.CreateDefaults();

                // Runs the Keys_CRM defaults: its groups, and parameter and class rows depending
                // on their Created flags. From this method it is reached only when this object's
                // Created is true.
                Keys_CRM tmpKeys_CRM = new Keys_CRM(_database);
                tmpKeys_CRM.CreateDefaults();

                Opportunity_CRM tmpOCR_CRM = new Opportunity_CRM(_database);
                tmpOCR_CRM.CreateDefaults();

                FirmwareKeys_CRM tmpSerialNumbers_CRM = new FirmwareKeys_CRM(_database);
                tmpSerialNumbers_CRM.CreateDefaults();

                TechnologicalEquipment tmpTechnologicalEquipment = new TechnologicalEquipment(_database);
                tmpTechnologicalEquipment.CreateDefaults();

                TechnologicalInstructions tmpTechnologicalInstructions = new TechnologicalInstructions(_database);
                tmpTechnologicalInstructions.CreateDefaults();

                TechnologicalConditions tmpTechnologicalConditions = new TechnologicalConditions(_database);
                tmpTechnologicalConditions.CreateDefaults();

                TechnologicalCovers tmpTechnologicalCovers = new TechnologicalCovers(_database);
                tmpTechnologicalCovers.CreateDefaults();

                TechnologicalAddParameters tmpTechnologicalAddParameters = new TechnologicalAddParameters(_database);
                tmpTechnologicalAddParameters.CreateDefaults();

                TechnologicalProcessingModes tmpTechnologicalProcessingModes = new TechnologicalProcessingModes(_database);
                tmpTechnologicalProcessingModes.CreateDefaults();

                TechnologicalProcessingKinds tmpTechnologicalProcessingKinds = new TechnologicalProcessingKinds(_database);
                tmpTechnologicalProcessingKinds.CreateDefaults();
                
                TechnologicalStepTemplates tmpTechnologicalOperationTemplates = new TechnologicalStepTemplates(_database);
                tmpTechnologicalOperationTemplates.CreateDefaults();

                TechnologicalRoughness tmpTechnologicalRoughness = new TechnologicalRoughness(_database);
                tmpTechnologicalRoughness.CreateDefaults();

                Files tmpFiles = new Files(_database);
                tmpFiles.CreateDefaults();
                
                // Runs after the Accounts_CRM deletes at the top of the block, so whatever it
                // inserts stays in place.
                Accounts_CRM tmpAccounts = new Accounts_CRM(_database);
                tmpAccounts.CreateDefaults();

                DemoDisks_CRM tmpDemoDisks_CRM = new DemoDisks_CRM(_database);
                tmpDemoDisks_CRM.CreateDefaults();

                ChangeNotifications tmpChangeNotificatiopns = new ChangeNotifications(_database);
                tmpChangeNotificatiopns.CreateDefaults();

                Delivery_CRM tmpDelivery_CRM = new Delivery_CRM(_database);
                tmpDelivery_CRM.CreateDefaults();

                // Last helper in the sequence. Its defaults are written only if every earlier
                // CreateDefaults call completed without throwing.
                Types_CRM tmpTypes_CRM = new Types_CRM(_database);
                tmpTypes_CRM.CreateDefaults();
            }
        }

        #endregion
    }
}
