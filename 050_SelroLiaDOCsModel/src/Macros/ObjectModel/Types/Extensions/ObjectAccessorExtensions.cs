/*
 * Gives culture-neutral access to ObjectAccessor members. Each method reads
 * AccessorManager.Culture and calls the English member when it is EN, and the Russian counterpart
 * for any other value. Methods that pass accessors on first convert them with ToRefObj or
 * ToОбъект, so the callee receives the wrapper type that matches the chosen member. Callers can
 * thus write one code path that works under either macro language.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Hierarchical;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions
{
    static internal class ObjectAccessorExtensions
    {
        public static ObjectAccessor GetMasterObject(this ObjectAccessor referenceObject)
        {
            // Culture is read on every call, so a change takes effect on the next call.
            if (AccessorManager.Culture == Language.EN)
            {
                return referenceObject.MasterObject;
            }
            return referenceObject.Владелец;
        }

        public static ObjectAccessor GetParentObject(this ObjectAccessor referenceObject)
        {
            if (AccessorManager.Culture == Language.EN)
            {
                return referenceObject.ParentObject;
            }
            return referenceObject.РодительскийОбъект;
        }

        public static IEnumerable<ObjectAccessor> GetParentObjects(this ObjectAccessor referenceObject)
        {
            if (AccessorManager.Culture == Language.EN)
            {
                return referenceObject.ParentObjects;
            }
            return referenceObject.РодительскиеОбъекты;
        }

        public static IEnumerable<ObjectAccessor> GetChildObjects(this ObjectAccessor referenceObject)
        {
            if (AccessorManager.Culture == Language.EN)
            {
                return referenceObject.ChildObjects;
            }
            return referenceObject.ДочерниеОбъекты;
        }

        public static ObjectAccessor GetLinkedObject(this ObjectAccessor referenceObject, string linkName)
        {
            if (AccessorManager.Culture == Language.EN)
            {
                // Indexers keyed by link name; what an unknown name gives back is up to the
                // indexer.
                return referenceObject.LinkedObject[linkName];
            }
            return referenceObject.СвязанныйОбъект[linkName];
        }

        public static IEnumerable<ObjectAccessor> GetLinkedObjects(this ObjectAccessor referenceObject, string linkName)
        {
            if (AccessorManager.Culture == Language.EN)
            {
                return referenceObject.LinkedObjects[linkName];
            }
            return referenceObject.СвязанныеОбъекты[linkName];
        }

        public static IEnumerable<HierarchyLinkAccessor> GetChildHierarchyLinks(this ObjectAccessor referenceObject)
        {
            if (AccessorManager.Culture == Language.EN)
            {
                return referenceObject.ChildHierarchyLinks;
            }
            return referenceObject.ДочерниеПодключения;
        }

        public static IEnumerable<HierarchyLinkAccessor> GetParentHierarchyLinks(this ObjectAccessor referenceObject)
        {
            if (AccessorManager.Culture == Language.EN)
            {
                return referenceObject.ParentHierarchyLinks;
            }
            return referenceObject.РодительскиеПодключения;
        }

        public static ObjectAccessor GetCopy(this ObjectAccessor referenceObject, string className, ObjectAccessor parentObject, string[] skipParameters)
        {
            if (AccessorManager.Culture == Language.EN)
            {
                // A null parentObject is passed on as null, because the conversion helpers accept
                // a null receiver.
                return referenceObject.Copy(className, parentObject.ToRefObj(), skipParameters);
            }
            return referenceObject.Копия(className, parentObject.ToОбъект(), skipParameters);
        }

        public static ObjectAccessor GetFullCopy(this ObjectAccessor referenceObject, string[] copyLinks)
        {
            if (AccessorManager.Culture == Language.EN)
            {
                return referenceObject.FullCopy(copyLinks);
            }
            return referenceObject.ПолнаяКопия(copyLinks);
        }

        public static ObjectAccessor GetAuthor(this ObjectAccessor referenceObject)
        {
            if (AccessorManager.Culture == Language.EN)
            {
                return referenceObject.Author;
            }
            return referenceObject.Автор;
        }

        public static IEnumerable<SignatureAccessor> GetSignatures(this ObjectAccessor referenceObject)
        {
            if (AccessorManager.Culture == Language.EN)
            {
                return referenceObject.Signatures;
            }
            return referenceObject.Подписи;
        }

        public static void SetParent(this ObjectAccessor referenceObject, ObjectAccessor value)
        {
            if (AccessorManager.Culture == Language.EN)
            {
                // The return keeps the Russian setter from also running.
                referenceObject.ParentObject = value.ToRefObj();
                return;
            }
            referenceObject.РодительскийОбъект = value.ToОбъект();
        }

        /// <summary>
        /// Null maps to null, and a RefObj is returned as is. Any other accessor, such as an
        /// Объект, is rewrapped around the same object, context and hierarchy link.
        /// </summary>
        public static RefObj ToRefObj(this ObjectAccessor referenceObject)
        {
            if (referenceObject == null)
            {
                return null;
            }

            if (referenceObject is RefObj refObj)
            {
                return refObj;
            }
            return RefObj.CreateInstance(referenceObject.Object, referenceObject.Context, referenceObject.HierarchyLink);
        }

        /// <summary>
        /// Mirror of ToRefObj for the Russian wrapper type, with the same null and same-type
        /// shortcuts.
        /// </summary>
        public static Объект ToОбъект(this ObjectAccessor referenceObject)
        {
            if (referenceObject == null)
            {
                return null;
            }

            if (referenceObject is Объект obj)
            {
                return obj;
            }
            return Объект.CreateInstance(referenceObject.Object, referenceObject.Context, referenceObject.HierarchyLink);
        }

        public static bool AddSignature(this ObjectAccessor referenceObject, string signatureType, ObjectAccessor user)
        {
            if (AccessorManager.Culture == Language.EN)
            {
                // The user is converted to the wrapper type the chosen member expects; the result
                // is that member's own boolean.
                return referenceObject.AddSignature(signatureType, user.ToRefObj());
            }
            return referenceObject.ДобавитьПодпись(signatureType, user.ToОбъект());
        }

        public static bool SetSignature(this ObjectAccessor referenceObject, string signatureType, ObjectAccessor user, string resolution)
        {
            if (AccessorManager.Culture == Language.EN)
            {
                return referenceObject.SetSignature(signatureType, user.ToRefObj(), resolution);
            }
            // Same conversion for the Russian signing member, with the resolution passed through
            // unchanged.
            return referenceObject.Подписать(signatureType, user.ToОбъект(), resolution);
        }
    }
}
