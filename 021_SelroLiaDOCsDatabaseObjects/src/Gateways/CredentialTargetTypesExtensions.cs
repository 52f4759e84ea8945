/*
 * Maps each access command to the kind of object its credentials are checked against, through a
 * single switch in an extension method, so callers can write
 * accessCommand.GetCredentialTargetType(). Several commands share one target kind, but each case
 * returns on its own rather than being grouped with others. A command with no case throws
 * NotImplementedException, so every new AccessCommandId value needs a case here before its access
 * can be resolved.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Методы расширения для перечисляемого типа <see cref="CredentialTargetTypes"/>.
    /// </summary>
    public static class CredentialTargetTypesExtensions
    {
        /// <summary>
        /// Возвращает тип объектов управления доступом, связанный с указанной командой.
        /// </summary>
        /// <returns>
        /// Тип объектов управления доступом, связанный с указанной командой.
        /// </returns>
        /// <exception cref="System.NotImplementedException">
        /// Для указанной команды тип объектов управления доступом и соответствующее сопоставление еще не были реализованы.
        /// </exception>
        public static CredentialTargetTypes GetCredentialTargetType ( this AccessCommandId accessCommand )
        {
            // Each case returns at once and no two cases share a label, so the order of the cases
            // has no effect on the result; for example, ReferenceLanguage matches its own case and
            // yields ReferenceObjects.
            switch (accessCommand)
            {
                // Editing credential access state is mapped like an ordinary reference-object
                // command, not to System, even though it concerns credentials themselves.
                case AccessCommandId.EditCredentialAccessState:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceTemporaryServers:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceExternalFieldLinks:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceLabelTypes:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceLanguage:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceReportTemplates:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceEReportTableFields:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceEReportTableLinks:
                    return CredentialTargetTypes.ReferenceObjects;
                // The EReport commands split by target kind: table fields and table links give
                // ReferenceObjects, while the link-structure, link and most action-detail commands
                // give ReferenceStructure, so changing one of these changes which kind of target a
                // granted right has to cover.
                case AccessCommandId.ReferenceEReportTableLinkStructure:
                    return CredentialTargetTypes.ReferenceStructure;
                case AccessCommandId.ReferenceEReportLinks:
                    return CredentialTargetTypes.ReferenceStructure;
                case AccessCommandId.ReferenceEReportLinkStructure:
                    return CredentialTargetTypes.ReferenceStructure;
                // ReferenceEReportAction itself maps to ReferenceObjects, while its fields,
                // structure and field-link-structure commands just below map to
                // ReferenceStructure.
                case AccessCommandId.ReferenceEReportAction:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceEReportActionFields:
                    return CredentialTargetTypes.ReferenceStructure;
                case AccessCommandId.ReferenceEReportActionStructure:
                    return CredentialTargetTypes.ReferenceStructure;
                case AccessCommandId.ReferenceEReportActionFieldLinkStructure:
                    return CredentialTargetTypes.ReferenceStructure;
                case AccessCommandId.ReferenceItemForm:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceItemFormField:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceItemFormTab:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceAccessGroups:
                    return CredentialTargetTypes.ReferenceObjects;
                // Only the object page and the reference page map to WorkingPage. The other
                // working pages in this switch map to System, except
                // WorkingPageSendBusinessProcess, which maps to BusinessProcesses.
                case AccessCommandId.WorkingPageObjectPage:
                    return CredentialTargetTypes.WorkingPage;
                case AccessCommandId.WorkingPageReferencePage:
                    return CredentialTargetTypes.WorkingPage;
                case AccessCommandId.WorkingPageUpgradePage:
                    return CredentialTargetTypes.System;
                case AccessCommandId.WorkingPageUserPage:
                    return CredentialTargetTypes.System;
                case AccessCommandId.WorkingPageDataServerPage:
                    return CredentialTargetTypes.System;
                case AccessCommandId.WorkingPageCredentialsPage:
                    return CredentialTargetTypes.System;
                case AccessCommandId.WorkingPageScheduler:
                    return CredentialTargetTypes.System;
                case AccessCommandId.WorkingPageTenantPage:
                    return CredentialTargetTypes.System;
                case AccessCommandId.WorkingPageEMailServerPage:
                    return CredentialTargetTypes.System;
                // Deleting file references is a System-level working page, separate from
                // DeleteReferenceObjectFile below, which maps to ReferenceStructure.
                case AccessCommandId.WorkingPageDeleteFileReferences:
                    return CredentialTargetTypes.System;
                // ObjectDelete and Restore both map to ReferenceStructure, so
                // the right to delete or restore is granted on structure rather than on single
                // objects, unlike ObjectCreateChildren below.
                case AccessCommandId.ObjectDelete:
                    return CredentialTargetTypes.ReferenceStructure;
                case AccessCommandId.Restore:
                    return CredentialTargetTypes.ReferenceStructure;
                case AccessCommandId.ObjectCreateChildren:
                    return CredentialTargetTypes.ReferenceObjects;
                // File commands differ here: attaching a file to a reference object is checked
                // against ReferenceObjects, while deleting one, like ObjectDelete, is checked
                // against ReferenceStructure.
                case AccessCommandId.AttachReferenceObjectFile:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.DeleteReferenceObjectFile:
                    return CredentialTargetTypes.ReferenceStructure;
                // Configuration and EMail each have exactly one command mapped to them in this
                // switch, so any right on these target kinds applies only to
                // SystemEditConfigurations and EMailSending.
                case AccessCommandId.SystemEditConfigurations:
                    return CredentialTargetTypes.Configuration;
                case AccessCommandId.EMailSending:
                    return CredentialTargetTypes.EMail;
                case AccessCommandId.ReferenceBusinessProcessSchema:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.WorkingPageAccessAudit:
                    return CredentialTargetTypes.System;
                case AccessCommandId.WorkingPageErrorAudit:
                    return CredentialTargetTypes.System;
                // Sending a business process is the only command here that maps to
                // BusinessProcesses; the business-process schema, version and reference commands
                // stay on ReferenceObjects.
                case AccessCommandId.WorkingPageSendBusinessProcess:
                    return CredentialTargetTypes.BusinessProcesses;
                case AccessCommandId.ReferenceProductsAndServices:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceInstallServices:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceConfigurations:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.WorkingPageCustomFilters:
                    return CredentialTargetTypes.System;
                case AccessCommandId.ReferenceProductVersions:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.WorkingPageAdministerDictionaryPages:
                    return CredentialTargetTypes.System;
                // Filter commands do not share one target kind: EReport custom filters and file
                // import rule filters map to ReferenceStructure, while WorkingPageCustomFilters
                // above maps to System.
                case AccessCommandId.ReferenceEReportCustomFilters:
                    return CredentialTargetTypes.ReferenceStructure;
                case AccessCommandId.ReferenceFileGroups:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceFileType:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceFileImportRuleFilters:
                    return CredentialTargetTypes.ReferenceStructure;
                case AccessCommandId.ReferenceBusinessProcessVersions:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceBusinessProcess:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceTenants:
                    return CredentialTargetTypes.ReferenceObjects;
                case AccessCommandId.ReferenceObjectHistory:
                    return CredentialTargetTypes.ReferenceObjects;
                // Any command without a case, including an enum member added later, ends up here
                // and throws NotImplementedException whose message is the command's text from
                // EnumToString, rather than falling back to a default target kind.
                default:
                    throw new NotImplementedException(accessCommand.EnumToString ());
            }
        }
    }
}
