/*
 * Wraps model objects in macro accessors bound to a MacroContext. Each factory picks the English
 * accessor types when the language, or AccessorManager.Culture in its place, is EN, and the
 * non-English counterparts otherwise; GetAccessorValue sends a raw value to the matching factory.
 * A null context throws, a null single object yields null, and a null collection throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions
{
    public static class MacroContextExtensions
    {
        public static ObjectAccessor CreateObject(this MacroContext context, ReferenceObject referenceObject)
        {
            // Language.Neutral defers the choice to AccessorManager.Culture at call time.
            return CreateObject(context, referenceObject, Language.Neutral);
        }

        public static ObjectAccessor CreateObject(this MacroContext context, ReferenceObject referenceObject, Language language)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (referenceObject == null)
                return null;

            // After this step, any language other than EN selects the non-English accessor.
            if (language == Language.Neutral)
                language = AccessorManager.Culture;

            var objectAccessor = language == Language.EN ? (ObjectAccessor)RefObj.CreateInstance(referenceObject, context) : Объект.CreateInstance(referenceObject, context);
            // OnCreated is called only when referenceObject.Changing is true; other objects get a
            // plain accessor.
            if (referenceObject.Changing)
                objectAccessor.OnCreated();

            return objectAccessor;
        }

        public static IEnumerable<ObjectAccessor> CreateObjects(this MacroContext context, IEnumerable<ReferenceObject> referenceObjects)
        {
            return CreateObjects(context, referenceObjects, Language.Neutral);
        }

        public static IEnumerable<ObjectAccessor> CreateObjects(this MacroContext context, IEnumerable<ReferenceObject> referenceObjects, Language language)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (referenceObjects == null)
                throw new ArgumentNullException("referenceObjects");

            if (language == Language.Neutral)
                language = AccessorManager.Culture;

            // Returns one list accessor over the whole sequence, typed as
            // IEnumerable<ObjectAccessor>.
            return language == Language.EN ? (IEnumerable<ObjectAccessor>)new RefObjList(referenceObjects, context) : new Объекты(referenceObjects, context);
        }

        public static HierarchyLinkAccessor CreateHierarchyLink(this MacroContext context, ComplexHierarchyLink hierarchyLink)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (hierarchyLink == null)
                return null;

            // Unlike the overload taking a language, this one reads AccessorManager.Culture
            // directly, with the same result as passing Neutral.
            return AccessorManager.Culture == Language.EN ? (HierarchyLinkAccessor)HierarchyLink.CreateInstance(hierarchyLink, context) : Подключение.CreateInstance(hierarchyLink, context);
        }

        public static HierarchyLinkAccessor CreateHierarchyLink(this MacroContext context, ComplexHierarchyLink hierarchyLink, Language language)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (hierarchyLink == null)
                return null;

            if (language == Language.Neutral)
                language = AccessorManager.Culture;

            return language == Language.EN ? (HierarchyLinkAccessor)HierarchyLink.CreateInstance(hierarchyLink, context) : Подключение.CreateInstance(hierarchyLink, context);
        }

        public static IEnumerable<HierarchyLinkAccessor> CreateHierarchyLinks(this MacroContext context, IEnumerable<ComplexHierarchyLink> hierarchyLinks)
        {
            return CreateHierarchyLinks(context, hierarchyLinks, Language.Neutral);
        }

        public static IEnumerable<HierarchyLinkAccessor> CreateHierarchyLinks(this MacroContext context, IEnumerable<ComplexHierarchyLink> hierarchyLinks, Language language)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (hierarchyLinks == null)
                throw new ArgumentNullException("hierarchyLinks");

            if (language == Language.Neutral)
                language = AccessorManager.Culture;

            // Makes the same EN or non-English choice as for objects, wrapping the whole sequence
            // in one list accessor.
            return language == Language.EN ? (IEnumerable<HierarchyLinkAccessor>)new HierarchyLinkList(hierarchyLinks, context) : new Подключения(hierarchyLinks, context);
        }

        public static SignatureAccessor CreateSignature(this MacroContext context, Signature signature)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (signature == null)
                return null;

            // Signatures always follow AccessorManager.Culture, since this factory takes no
            // language.
            return AccessorManager.Culture == Language.EN ? (SignatureAccessor)SignatureObj.CreateInstance(signature, context) : Подпись.CreateInstance(signature, context);
        }

        public static InputDialog CreateInputDialog(this MacroContext context, string caption)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            return AccessorManager.Culture == Language.EN ? new InputDialog(context, caption) : new ДиалогВвода(context, caption);
        }

        public static IEnumerable<ValueListItemAccessor> CreateParameterValueList(this MacroContext context, IEnumerable<ListValue> values)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (values == null)
                return null;

            // Each ListValue is turned into an item by the chosen item type's CreateInstance and
            // copied into a new List at once, so the source sequence is enumerated here; a null
            // sequence gives null.
            return AccessorManager.Culture == Language.EN
                ? (IEnumerable<ValueListItemAccessor>)new ValueList(new AccessorCollection<ValueListItem>(new List<ValueListItem>(values.Select<ListValue, ValueListItem>(ValueListItem.CreateInstance))))
                : new СписокЗначений(new AccessorCollection<ЗначениеСписка>(new List<ЗначениеСписка>(values.Select<ListValue, ЗначениеСписка>(ЗначениеСписка.CreateInstance))));
        }

        public static object GetAccessorValue(this MacroContext context, object obj)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (obj == null)
                return null;

            // The checks run in order and the first match wins: a single ReferenceObject, then a
            // sequence of them, then a hierarchy link, then a signature; anything else, such as a
            // number or string, is returned unchanged.
            var ro = obj as ReferenceObject;
            // Uses the Neutral overloads, so the language always follows AccessorManager.Culture.
            if (ro != null)
                return context.CreateObject(ro);

            var roCollecion = obj as IEnumerable<ReferenceObject>;
            if (roCollecion != null)
                return context.CreateObjects(roCollecion);

            var hl = obj as ComplexHierarchyLink;
            if (hl != null)
                return context.CreateHierarchyLink(hl);

            var sign = obj as Signature;
            if (sign != null)
                return context.CreateSignature(sign);

            return obj;
        }
    }
}
