/*
 * Declares a setup action hidden from the list, with its comment text taken from the resource
 * strings, and a private Setting type.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class UpdateSelectReferenceObjectDialogSettingsAction : SetupAction
    {
        public override bool Visible => false;

        public override string ActionComment => Texts.UpdateSelectReferenceObjectDialogSettingsAction;

        /// <summary>
        /// Plain property holder: a Guid, seven integer fields for user, application,
        /// configuration, interface, group and context, and a Data string.
        /// </summary>
        private class Setting
        {
            public System.Guid Guid { get; set; }

            public int UserId { get; set; }

            public int ApplicationID { get; set; }

            public int ConfigurationID { get; set; }

            public int ConfigurationUseType { get; set; }

            public int InterfaceID { get; set; }

            public string Data { get; set; }

            public int GroupId { get; set; }

            public int ContextId { get; set; }
        }
    }
}
