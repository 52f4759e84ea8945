/*
 * Declares the user-interface operations that collision solutions call on. These cover navigating
 * to a project or reference object, showing messages and property dialogs, and asking yes/no
 * questions, some with prompt options tied to an option identifier. They also let the user pick a
 * resource group, a linked object or one of several reference objects.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ProjectResources;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    public interface ISolutionUIProvider
    {
        void GoToProject(ReferenceObject referenceObject);

        void ShowMessage(string message);

        bool AskQuestion(string question);

        bool AskQuestionWithPrompt(string question, bool showPromtOptions, string optionIdentifier);

        /// <summary>
        /// Because yesForAll is passed by ref, an implementation can change it, and the caller sees
        /// the new value after the call returns.
        /// </summary>
        bool AskQuestionWithYesForAll(string question, ref bool yesForAll, bool showPromtOptions, string optionIdentifier);

        ProjectResourcesReferenceObject SelectResourceGroup(ProjectResourcesReferenceObject resource);

        void GoToReferenceObject(ReferenceObject referenceObject);

        void ShowPropertyDialog(ReferenceObject referenceObject);

        ReferenceObject SelectLinkedObject(SelroLia.DOCs.References.ProjectManagement.ProjectElement element);

        ReferenceObject SelectReferenceObject(IEnumerable<ReferenceObject> referenceObjects);
    }
}
