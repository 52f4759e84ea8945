/*
 * Represents one record of the modification using-area reference, with typed access to its Content
 * and IsAutoText parameters and to the hierarchy-link match records listed under it.
 * CreateHierarchyLinkMatching adds one such record. It sets the action, then the source, added and
 * deleted complex hierarchy links, then the object link. It writes a name built from a resource
 * format string chosen by the action, and then ends changes on the new record.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.DOCs.Model.References.Modifications
{
	using Resources = SelroLia.DOCs.Resources;
    /// <summary>
    /// <inheritdoc cref="ModificationUsingAreaReference" path="/summary" />
    /// </summary>
    public class ModificationUsingAreaReferenceObject : SpecialReferenceObject<ModificationUsingAreaReference>
    {
        /// <summary>
        /// Internal, so records are constructed from within this library rather than by outside
        /// callers.
        /// </summary>
        internal ModificationUsingAreaReferenceObject(ModificationUsingAreaReference reference) : base(reference)
        { }
        /// <inheritdoc cref="ReferenceObject.Class" />
        public new ModificationUsingAreaType Class => (ModificationUsingAreaType)base.Class;
        /// <inheritdoc cref="ModificationReference.FieldKeys.Content"/>
        public StringParameter Content => (StringParameter)this[FieldKeys.Content];
        /// <inheritdoc cref="ModificationReference.FieldKeys.IsAutoText"/>
        public BooleanParameter IsAutoText => (BooleanParameter)this[FieldKeys.IsAutoText];
        /// <inheritdoc cref="RelationKeys.HierarchyLinkMatches"/>
        public List<HierarchyLinkMatchesReferenceObject> GetHierarchyLinkMatches()
        {
            // Never returns null: if TryGetObjects fails, a new empty list comes back, and linked
            // objects of any other type are dropped by OfType.
            return TryGetObjects(RelationKeys.HierarchyLinkMatches, out List<ReferenceObject> result) ? result.OfType<HierarchyLinkMatchesReferenceObject>().ToList() : new List<HierarchyLinkMatchesReferenceObject>();
        }
        /// <summary>
        /// Создать запись об отслеживании использования области спецификации изменениями связей.
        /// </summary>
        /// <param name="sourceLink">Отслеживаемая связь</param>
        /// <param name="addedLink">Добавленная связь</param>
        /// <param name="deletedLink">Удалённая связь</param>
        /// <param name="action">Действие. <see cref="IntegerEnum.ReplaceActions"/></param>
        public void CreateHierarchyLinkMatching(ComplexHierarchyLink sourceLink, ComplexHierarchyLink addedLink, ComplexHierarchyLink deletedLink, int action = 0)
        {
            // Without an added link nothing is created; of the other two links, only sourceLink is
            // guarded with ?. below.
            if (addedLink == null)
                return;

            // The new list object is cast directly, so it has to be a
            // HierarchyLinkMatchesReferenceObject or an InvalidCastException is thrown.
            HierarchyLinkMatchesReferenceObject matches = (HierarchyLinkMatchesReferenceObject)CreateListObject(RelationKeys.HierarchyLinkMatches);
            matches.Action.Value = action;
            matches.Links.ToOneToComplexHierarchy[HierarchyLinkMatchesReferenceObject.RelationKeys.SourceLink].SetLinkedComplexLink(sourceLink);
            matches.Links.ToOneToComplexHierarchy[HierarchyLinkMatchesReferenceObject.RelationKeys.AddedLink].SetLinkedComplexLink(addedLink);
            matches.Links.ToOneToComplexHierarchy[HierarchyLinkMatchesReferenceObject.RelationKeys.DeletedLink].SetLinkedComplexLink(deletedLink);
            // With no source link, the object link is given null.
            matches.SetLinkedObject(HierarchyLinkMatchesReferenceObject.RelationKeys.Object, sourceLink?.ChildObject);

            string name = string.Empty;
            // Action 0 formats the replace text with the old child, the new child and the new
            // parent. Action 1 formats the add text with the new child and parent. Any other
            // value, for example 2, leaves the name empty.
            if (action == 0)
                name = string.Format(Resources.Strings.Texts.ReplaceActionToStringText, sourceLink?.ChildObject, addedLink.ChildObject, addedLink.ParentObject);
            else if (action == 1)
                name = string.Format(Resources.Strings.Texts.AddActionToStringText, addedLink.ChildObject, addedLink.ParentObject);
            matches.Name.Value = name;
            // Called last, once the action, all links and the name are set.
            matches.EndChanges();
        }
        /// <summary>
        /// Поля объекта.
        /// </summary>
        public class FieldKeys
        {
            /// <inheritdoc cref="ModificationReference.FieldKeys.Content"/>
            public static readonly Guid Content = new Guid("7a3ff755-5841-4f89-bedc-90b435f1dcca");
            /// <inheritdoc cref="ModificationReference.FieldKeys.IsAutoText"/>
            public static readonly Guid IsAutoText = new Guid("ed82474f-3776-408e-81ac-e4dbd7792ca6");
        }
        /// <summary>
        /// Связи объекта.
        /// </summary>
        public class RelationKeys
        {
            /// <summary>
            /// Отслеженные изменения в использовании области спецификации в связях иерархии.
            /// </summary>
            public static readonly Guid HierarchyLinkMatches = new Guid("40a11b88-666f-4273-a850-f205eb170d28");
        }
    }
}
