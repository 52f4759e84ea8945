/*
 * Flowchart activity that adds a given object to a link of a reference object. The base class
 * ChangeLinkActivityBase handles the arguments and the validation; this class supplies only the
 * link change and the error text.
 */
using System.Diagnostics.CodeAnalysis;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    /// <summary>
    /// Добавление объекта в связь.
    /// </summary>
    public sealed class AddLinkedObjectActivity : ChangeLinkActivityBase
    {
        public static readonly string Name = Texts.AddLinkedObjectText;

        public AddLinkedObjectActivity()
        {
            DisplayName = Name;
        }

        /// <summary>
        /// Returning true asks the base class to check the linked object. The message property
        /// below supplies the text it reports when that check fails.
        /// </summary>
        [SuppressMessage("Microsoft.MSInternal", "CA903:InternalNewAPIReferencesOtherInternalAPIAssembliesRule", Justification = "<Pending>")]
        protected override bool IsValidateLinkedObject => true;

        protected override string ErrorValidationLinkedObjectMessage => Messages.NotSpecifiedAddLinkedObjectError;

        protected override bool ChangeLink(ReferenceObject referenceObject, ParameterGroup linkGroup, ReferenceObject newLinkedObject)
        {
            // A to-one link holds one object, so SetLinkedObject replaces it; any other link gets
            // the object added. In both branches a null return from the call becomes false.
            if (linkGroup.IsLinkToOne)
                return referenceObject.Links.ToOne[linkGroup].SetLinkedObject(newLinkedObject) != null;

            return referenceObject.AddLinkedObject(linkGroup, newLinkedObject) != null;
        }
    }
}
