/*
 * Run action whose name follows the linked process. Whenever the Process relation link changes,
 * Name becomes the default run-action text, a colon and the added object, trimmed to the Name
 * parameter's length. A null added object formats as an empty string.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.ProcessActions
{
    public class RunProcessActionReferenceObject : BusinessProcessActionReferenceObject
    {
        protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            if (link.LinkGroup.Guid == ProcessActionReferenceObject.RelationKeys.Process)
                Name.Value = StringsHelper.TrimMax(string.Format("{0}: {1}", SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.RunProcessActionDefaultName, addedObject), Name.ParameterInfo.Length, string.Empty);
        }

        internal RunProcessActionReferenceObject(ProcessActionsReference reference) : base(reference) { }
    }
}
