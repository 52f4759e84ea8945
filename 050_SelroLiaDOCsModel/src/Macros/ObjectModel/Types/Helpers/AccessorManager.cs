/*
 * Builds and serves a static registry that maps each DefaultSupportedType to a macro-facing
 * wrapper type and a converter, in two naming variants: EN, and RU for every other language. The
 * static constructor builds one read-only list per language other than Neutral. It picks the list
 * for the cached Culture as AccessorTypes, then copies it into a mutable "available" list that
 * RegisterTypes can extend at the front. A HashSet of every registered TypeClass and SubClass
 * backs IsAccessorType, which walks base types. Most lookups hand the current-culture list to
 * static helpers on AccessorDefaultType, while GetRealValue unwraps IProxyValue values
 * recursively.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration.ControlSettings;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Mail;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers
{
    /// <summary>
    /// All state lives in static fields filled by the static constructor; after that, RegisterTypes
    /// is the only public method that adds entries to the available list or to the type set.
    /// </summary>
    public static class AccessorManager
    {
        /// <summary>
        /// Read only through Culture, which fills it on first access and never changes it
        /// afterwards.
        /// </summary>
        private static Language _culture;
        /// <summary>
        /// Set at the end of RegisterAccessorTypes to the list for Culture and never replaced, so
        /// it does not see types added later by RegisterTypes.
        /// </summary>
        private static ReadOnlyCollection<AccessorDefaultType> _accessorTypes;
        /// <summary>
        /// Starts as a copy of AccessorTypes; RegisterTypes inserts at index 0, so later
        /// registrations sit ahead of the defaults and win in first-match searches such as TryCast.
        /// </summary>
        private static List<AccessorDefaultType> _availableAccessorTypes;

        /// <summary>
        /// One list per Language value other than Neutral; EN gets the EN wrappers and every other
        /// value gets the RU wrappers.
        /// </summary>
        private static Dictionary<Language, ReadOnlyCollection<AccessorDefaultType>> _allAccessorDefaultTypes;
        /// <summary>
        /// Filled from both TypeClass and SubClass of every default and registered entry, with
        /// null, Object and MarshalByRefObject left out; the HashSet silently ignores duplicates.
        /// </summary>
        private static readonly HashSet<Type> _allAccessorTypes = new HashSet<Type>();

        public static Language Culture
        {
            get
            {
                // Language.Neutral marks the culture as not yet resolved. It is resolved once and
                // cached, so a later change of ProductConfiguration.UICulture does not switch the
                // naming variant. Every language other than "en" maps to RU.
                if (_culture == Language.Neutral)
                    _culture = ProductConfiguration.UICulture.TwoLetterISOLanguageName == "en" ? Language.EN : Language.RU;
                return _culture;
            }
        }

        public static ReadOnlyCollection<AccessorDefaultType> AccessorTypes { get { return _accessorTypes; } }
        /// <summary>
        /// AsReadOnly wraps the live list rather than copying it, so a collection obtained earlier
        /// also shows entries inserted later by RegisterTypes.
        /// </summary>
        public static ReadOnlyCollection<AccessorDefaultType> AvailableAccessorTypes { get { return _availableAccessorTypes.AsReadOnly(); } }

        /// <summary>
        /// Pairs typeof(T) with an optional converter from an accessor value to the wrapper; a null
        /// func is allowed and is used for the signature list entries and the RU input dialog.
        /// </summary>
        public static Tuple<Type, Func<Object, Object>> CreateTypeDescription<T>(Func<Object, Object> func = null)
        {
            return new Tuple<Type, Func<object, object>>(typeof(T), func);
        }

        /// <summary>
        /// Adapts a factory that needs the underlying ReferenceObject and its context: any input
        /// that is not an ObjectAccessor yields null without calling the factory.
        /// </summary>
        public static Tuple<Type, Func<Object, Object>> CreateTypeDescription<T>(Func<ReferenceObject, MacroContext, ObjectAccessor> objectFunc)
        {
            return CreateTypeDescription<T>(obj =>
            {
                var objectAccessor = obj as ObjectAccessor;
                return objectAccessor == null ? null : objectFunc(objectAccessor.Object, objectAccessor.Context);
            });
        }

        /// <summary>
        /// Order matters: RegisterAvailableAccessorTypes reads AccessorTypes, which only
        /// RegisterAccessorTypes sets. An exception in either call leaves the whole class unusable
        /// through a TypeInitializationException.
        /// </summary>
        static AccessorManager()
        {
            RegisterAccessorTypes();
            RegisterAvailableAccessorTypes();
        }

        private static void RegisterAccessorTypes()
        {
            // The number of DefaultSupportedType values serves only as initial capacity; the
            // dictionary and list below hold exactly the twelve entries added by hand.
            var count = AdvancedEnumsExtensions.EnumHelper<DefaultSupportedType>.AllValues.Length;
            _allAccessorDefaultTypes = new Dictionary<Language, ReadOnlyCollection<AccessorDefaultType>>();

            foreach (var language in AdvancedEnumsExtensions.EnumHelper<Language>.AllValues)
            {
                if (language == Language.Neutral)
                    continue;

                // A fresh dictionary per language keeps the EN and RU converters apart; its
                // indexer below throws KeyNotFoundException if a Register method leaves out a key.
                var types = new Dictionary<DefaultSupportedType, Tuple<Type, Func<Object, Object>>>(count);

                // Only EN takes the EN branch, so any further Language value would silently
                // receive the RU wrappers.
                if (language == Language.EN)
                    RegisterENAccessorTypes(types);
                else
                    RegisterRUAccessorTypes(types);

                // Each entry joins a caption, the wrapper type and converter registered for its
                // key, the model type it stands for, its key and an icon name. List entries also
                // name their element entry through enumerableDefaultType, for example
                // ReferenceObjectList pointing to ReferenceObject; AccessDirection and MaskType
                // have no such link.
                var accessorTypes = new List<AccessorDefaultType>(count)
                    {
                        new AccessorDefaultType(Texts.ObjectCaption, types[DefaultSupportedType.ReferenceObject].Item1, types[DefaultSupportedType.ReferenceObject].Item2, typeof(ReferenceObject),
                        DefaultSupportedType.ReferenceObject, "Icons.Object_small"),

                        new AccessorDefaultType(Texts.ObjectsText, types[DefaultSupportedType.ReferenceObjectList].Item1, types[DefaultSupportedType.ReferenceObjectList].Item2, typeof(IEnumerable<ReferenceObject>),
                        DefaultSupportedType.ReferenceObjectList, "Icons.Object_small", enumerableDefaultType: DefaultSupportedType.ReferenceObject),

                        new AccessorDefaultType(Texts.HierarchyLinkText, types[DefaultSupportedType.HierarchyLink].Item1, types[DefaultSupportedType.HierarchyLink].Item2, typeof(ComplexHierarchyLink),
                        DefaultSupportedType.HierarchyLink, "Icons.Structures_small"),

                        new AccessorDefaultType(Texts.HierarchyLinks, types[DefaultSupportedType.HierarchyLinkList].Item1, types[DefaultSupportedType.HierarchyLinkList].Item2, typeof(IEnumerable<ComplexHierarchyLink>),
                        DefaultSupportedType.HierarchyLinkList, "Icons.Structures_small", enumerableDefaultType: DefaultSupportedType.HierarchyLink),

                        new AccessorDefaultType(Texts.InputDialogText, types[DefaultSupportedType.InputDialog].Item1, types[DefaultSupportedType.InputDialog].Item2, typeof(InputDialog), typeof(InputDialog),
                        DefaultSupportedType.InputDialog, "Icons.InputDialog_small"),

                        new AccessorDefaultType(Texts.SignatureText, types[DefaultSupportedType.SignatureObject].Item1, types[DefaultSupportedType.SignatureObject].Item2, typeof(Signature),
                        DefaultSupportedType.SignatureObject, "Icons.SignatureTypes_small"),

                        new AccessorDefaultType(Texts.SignaturesText, types[DefaultSupportedType.SignatureObjectList].Item1, types[DefaultSupportedType.SignatureObjectList].Item2, typeof(IEnumerable<Signature>),
                        DefaultSupportedType.SignatureObjectList, "Icons.SignatureTypes_small", enumerableDefaultType: DefaultSupportedType.SignatureObject),

                        new AccessorDefaultType(Texts.SignatureTypeText, types[DefaultSupportedType.SignatureType].Item1, types[DefaultSupportedType.SignatureType].Item2, typeof(SignatureType),
                        DefaultSupportedType.SignatureType, "Icons.SignatureTypes_small"),

                        new AccessorDefaultType(Texts.SignatureTypesText, types[DefaultSupportedType.SignatureTypeList].Item1, types[DefaultSupportedType.SignatureTypeList].Item2, typeof(IEnumerable<SignatureType>),
                        DefaultSupportedType.SignatureTypeList, "Icons.SignatureTypes_small", enumerableDefaultType: DefaultSupportedType.SignatureType),

                        new AccessorDefaultType(Texts.AccessDirectionText, types[DefaultSupportedType.AccessDirection].Item1, types[DefaultSupportedType.AccessDirection].Item2, typeof(IEnumerable<AccessDirection>),
                        DefaultSupportedType.AccessDirection, "Icons.Accesses_small"),

                        new AccessorDefaultType(Texts.MaskTypeText, types[DefaultSupportedType.MaskType].Item1, types[DefaultSupportedType.MaskType].Item2, typeof(IEnumerable<MaskType>),
                        DefaultSupportedType.MaskType, "Icons.Filter_small"),
                        
                        new AccessorDefaultType(Texts.TaskText, types[DefaultSupportedType.MailTask].Item1, types[DefaultSupportedType.MailTask].Item2, typeof(MailTask),
                        DefaultSupportedType.MailTask, "Icons.Task_small")
                    };

                _allAccessorDefaultTypes.Add(language, accessorTypes.AsReadOnly());
            }

            // Reading Culture here normally resolves it for the first time. Because it only yields
            // EN or RU and the loop adds both, the exception is not reached as the code stands.
            if (!_allAccessorDefaultTypes.TryGetValue(Culture, out _accessorTypes))
                throw new InvalidOperationException(Culture.EnumToString());
        }

        private static void RegisterAvailableAccessorTypes()
        {
            // ToList copies, so later inserts into the available list leave AccessorTypes and
            // every lookup built on it unchanged.
            _availableAccessorTypes = AccessorTypes.ToList();
            foreach (var accessorType in AccessorTypes)
                AddAccessorType(accessorType);
        }

        /// <summary>
        /// A null sequence is ignored, null items are skipped, and items already present (as judged
        /// by Contains) are not added twice. Each new item goes to index 0, so a batch A, B ends up
        /// ordered B, A, then the defaults.
        /// </summary>
        public static void RegisterTypes(IEnumerable<AccessorDefaultType> accessorTypes)
        {
            if (accessorTypes == null)
                return;

            foreach (var accessorType in accessorTypes.Where(at => at != null))
            {
                if (!_availableAccessorTypes.Contains(accessorType))
                {
                    _availableAccessorTypes.Insert(0, accessorType);
                    AddAccessorType(accessorType);
                }
            }
        }

        private static void AddAccessorType(AccessorDefaultType accessorType)
        {
            // Both the wrapper type and the sub-type go into the set, so IsAccessorType recognises
            // either one; null values are dropped by the overload below.
            AddAccessorType(accessorType.TypeClass);
            AddAccessorType(accessorType.SubClass);
        }

        private static void AddAccessorType(Type type)
        {
            // Object and MarshalByRefObject are left out because IsAccessorType walks base chains;
            // with either one in the set, almost every type would count as an accessor type.
            if (type == null || type == typeof(Object) || type == typeof(MarshalByRefObject))
                return;

            _allAccessorTypes.Add(type);
        }

        #region Работа с типами PDM-макросов
        private static List<Type> _defaultSupportedMacroTypes;

        /// <summary>
        /// Built lazily from AccessorTypes on first read and cached. The same mutable List is
        /// returned on every call, so any change a caller makes to it persists for all later
        /// callers.
        /// </summary>
        public static List<Type> DefaultSupportedMacroTypes => _defaultSupportedMacroTypes ?? (_defaultSupportedMacroTypes = AccessorDefaultType.GetTypeClasses(AccessorTypes));

        public static String GetDefaultTypeName(DefaultSupportedType defaultType)
        {
            return AccessorDefaultType.GetDefaultTypeName(AccessorTypes, defaultType);
        }

        public static Type GetDefaultTypeClass(DefaultSupportedType defaultType)
        {
            return AccessorDefaultType.GetDefaultTypeClass(AccessorTypes, defaultType);
        }

        /// <summary>
        /// Looks up the list of the given macro language instead of the current culture, so EN and
        /// RU wrapper classes can be resolved side by side.
        /// </summary>
        public static Type GetDefaultTypeClass(DefaultSupportedType defaultType, Language macrolanguage)
        {
            // Only EN and RU are present, so Language.Neutral throws ArgumentException.
            if(!_allAccessorDefaultTypes.TryGetValue(macrolanguage, out var types))
                throw new ArgumentException(macrolanguage.ToString());

            return AccessorDefaultType.GetDefaultTypeClass(types, defaultType);
        }

        public static Type GetDefaultSubClass(DefaultSupportedType defaultType, Boolean strongType = true)
        {
            return AccessorDefaultType.GetDefaultSubClass(AccessorTypes, defaultType, strongType);
        }

        public static DefaultSupportedType GetDefaultSupportedType(Type type)
        {
            return AccessorDefaultType.GetDefaultSupportedType(AccessorTypes, type);
        }

        public static Type GetRealType(DefaultSupportedType defaultType)
        {
            return AccessorDefaultType.GetRealType(AccessorTypes, defaultType);
        }

        public static Type GetRealType(Type type)
        {
            return AccessorDefaultType.GetRealType(AccessorTypes, type);
        }

        public static Type GetTypeByRealType(Type realType)
        {
            return AccessorDefaultType.GetTypeByRealType(AccessorTypes, realType);
        }

        public static AccessorDefaultType GetEnumerableAccessorType(Type type)
        {
            return AccessorDefaultType.GetEnumerableAccessorType(AccessorTypes, type);
        }

        public static AccessorDefaultType GetAvailableAccessorType(Type type)
        {
            return AccessorDefaultType.GetAccessorType(AvailableAccessorTypes, type);
        }

        public static AccessorDefaultType GetAccessorType(Type type)
        {
            return AccessorDefaultType.GetAccessorType(AccessorTypes, type);
        }

        public static AccessorDefaultType GetAccessorType(DefaultSupportedType defaultType)
        {
            return AccessorDefaultType.GetAccessorType(AccessorTypes, defaultType);
        }

        public static Type GetValueListType()
        {
            // Mirrors the culture split of the registry: EN gives ValueList and the RU culture
            // gives СписокЗначений.
            return Culture == Language.EN ? typeof(ValueList) : typeof(СписокЗначений);
        }

        /// <summary>
        /// Count and the indexer are bound at run time, and Count is read again on each pass. Items
        /// that are not ObjectAccessor become null entries rather than being dropped, so the
        /// result's indexes line up with the source.
        /// </summary>
        public static List<ObjectAccessor> GetObjects(dynamic desktopObject)
        {
            var objects = new List<ObjectAccessor>();
            for (var i = 0; desktopObject.Count > i; ++i)
                objects.Add(desktopObject[i] as ObjectAccessor);

            return objects;
        }

        /// <summary>
        /// Same run-time access as GetObjects; items that are not HierarchyLinkAccessor become null
        /// entries at their original index.
        /// </summary>
        public static List<HierarchyLinkAccessor> GetHierarhyLinks(dynamic desktopObject)
        {
            var objects = new List<HierarchyLinkAccessor>();
            for (var i = 0; desktopObject.Count > i; ++i)
                objects.Add(desktopObject[i] as HierarchyLinkAccessor);

            return objects;
        }

        /// <summary>
        /// Walks only the BaseType chain from the given type upward; interfaces are not checked.
        /// Example: if class D derives from registered class C, D misses in the set, C hits, and
        /// the result is true.
        /// </summary>
        public static Boolean IsAccessorType(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            while (type != null && type != typeof(Object) && type != typeof(MarshalByRefObject))
            {
                if (_allAccessorTypes.Contains(type))
                    return true;

                type = type.BaseType;
            }

            return false;
        }

        /// <summary>
        /// A null value returns null before any lookup. The match needs TypeClass to equal toType
        /// exactly, with no base types considered, and the first hit in the available list wins.
        /// When nothing matches, the value is returned unchanged.
        /// </summary>
        public static Object TryCast(Object value, Type toType)
        {
            if (toType == null)
                throw new ArgumentNullException(nameof(toType));

            if (value == null)
                return null;

            var accessorType =  AvailableAccessorTypes.FirstOrDefault(t => t.TypeClass == toType);
            return accessorType == null ? value : accessorType.Convert(value);
        }

        /// <summary>
        /// Checks in this order: a single proxy is unwrapped; a sequence typed as IEnumerable of
        /// IProxyValue has every element unwrapped; any other non-generic sequence holding at least
        /// one proxy has every element passed through recursively, so non-proxies stay as they are.
        /// Both sequence branches return a new List of object, not the original collection type.
        /// </summary>
        public static object GetRealValue(object value)
        {
            if (value == null)
                return null;

            var proxyValue = value as IProxyValue;
            if (proxyValue != null)
                return proxyValue.GetRealValue();

            var enumerableProxyValue = value as IEnumerable<IProxyValue>;
            if (enumerableProxyValue != null)
                return enumerableProxyValue.Select(GetRealValue).ToList();

            var enumerable = value as System.Collections.IEnumerable;
            // A string is enumerable but holds no IProxyValue, so it falls through and comes back
            // unchanged; the third branch enumerates the source twice.
            if (enumerable != null && enumerable.OfType<IProxyValue>().Any())
                return enumerable.Cast<object>().Select(GetRealValue).ToList();
            
            return value;
        }
        #endregion
        
        /// <summary>
        /// Converters take the accessor produced by the object model. A single wrapper yields null
        /// when the input is the wrong accessor type, and a list wrapper yields an empty list.
        /// </summary>
        private static void RegisterENAccessorTypes(Dictionary<DefaultSupportedType, Tuple<Type, Func<Object, Object>>> types)
        {
            types.Add(DefaultSupportedType.ReferenceObject, CreateTypeDescription<RefObj>(
                obj =>
                {
                    var objAccessor = obj as ObjectAccessor;
                    return objAccessor == null ? null : RefObj.CreateInstance(objAccessor.Object, objAccessor.Context);
                }));

            types.Add(DefaultSupportedType.ReferenceObjectList, CreateTypeDescription<RefObjList>(
                obj =>
                {
                    var objects = new RefObjList();
                    var enumerable = obj as System.Collections.IEnumerable;
                    if (enumerable != null)
                    {
                        // Cast throws InvalidCastException if any element is not an
                        // ObjectAccessor. An empty sequence skips Initialize, and the context for
                        // the whole list is taken from the first item only.
                        var items = enumerable.Cast<ObjectAccessor>().ToArray();
                        if (items.Length != 0)
                            objects.Initialize(items.Select(o => o.Object), items[0].Context, null);
                    }
                    return objects;
                }));

            types.Add(DefaultSupportedType.HierarchyLink, CreateTypeDescription<HierarchyLink>(
                obj =>
                {
                    var hlAccessor = obj as HierarchyLinkAccessor;
                    return hlAccessor == null ? null : HierarchyLink.CreateInstance(hlAccessor.HierarchyLink, hlAccessor.Context);
                }));

            types.Add(DefaultSupportedType.HierarchyLinkList, CreateTypeDescription<HierarchyLinkList>(
                obj =>
                {
                    var objects = new HierarchyLinkList();
                    var enumerable = obj as System.Collections.IEnumerable;
                    if (enumerable != null)
                    {
                        var items = enumerable.Cast<HierarchyLinkAccessor>().ToArray();
                        // As with objects, an empty sequence leaves the list uninitialised, a
                        // foreign element makes Cast throw, and the first link supplies the shared
                        // context.
                        if (items.Any())
                            objects.Initialize(items.Select(o => o.HierarchyLink), items[0].Context);
                    }
                    return objects;
                }));

            // Passes the value through only when it already is an InputDialog; anything else
            // becomes null.
            types.Add(DefaultSupportedType.InputDialog, CreateTypeDescription<InputDialog>(obj => obj as InputDialog));

            types.Add(DefaultSupportedType.SignatureObject, CreateTypeDescription<SignatureObj>(
                obj =>
                {
                    var sAccessor = obj as SignatureAccessor;
                    return sAccessor == null ? null : SignatureObj.CreateInstance(sAccessor.Signature, sAccessor.Context);
                }));

            // No converter is supplied for signature lists, in either language.
            types.Add(DefaultSupportedType.SignatureObjectList, CreateTypeDescription<SignatureObjList>());

            types.Add(DefaultSupportedType.SignatureType, CreateTypeDescription<SignatureTypeObj>(
                obj =>
                {
                    var stAccessor = obj as SignatureTypeAccessor;
                    return stAccessor == null ? null : SignatureTypeObj.CreateInstance(stAccessor.SignatureType, stAccessor.Context);
                }));

            types.Add(DefaultSupportedType.SignatureTypeList, CreateTypeDescription<SignatureTypeObjList>());

            // The input is ignored: each conversion returns a new wrapper around
            // AccessDirection.Default, and MaskType below likewise always starts from
            // MaskType.Simple.
            types.Add(DefaultSupportedType.AccessDirection, CreateTypeDescription<AccessDirectionObj>(
                obj => AccessDirectionObj.CreateInstance(AccessDirection.Default)));

            types.Add(DefaultSupportedType.MaskType, CreateTypeDescription<TypeOfMask>(
                obj => TypeOfMask.CreateInstance(MaskType.Simple)));
            
            // Returns null for anything that is not a MailTaskAccessor; otherwise wraps its mail
            // task with the accessor's context.
            types.Add(DefaultSupportedType.MailTask, CreateTypeDescription<MailTaskObj>(
                obj =>
                {
                    var mailTaskAccessor = obj as MailTaskAccessor;
                    if (mailTaskAccessor == null)
                        return null;
            
                    return MailTaskObj.CreateInstance(
                        mailTaskAccessor.MailTask,
                        mailTaskAccessor.Context);
                }));
        }

        /// <summary>
        /// Registers the same twelve keys as the EN variant with RU wrapper classes. The
        /// differences are that ReferenceObject passes Объект.CreateInstance directly instead of a
        /// lambda, and InputDialog gets no converter.
        /// </summary>
        private static void RegisterRUAccessorTypes(Dictionary<DefaultSupportedType, Tuple<Type, Func<Object, Object>>> types)
        {
            types.Add(DefaultSupportedType.ReferenceObject, CreateTypeDescription<Объект>(Объект.CreateInstance));

            types.Add(DefaultSupportedType.ReferenceObjectList, CreateTypeDescription<Объекты>(
                obj =>
                {
                    var objects = new Объекты();
                    var enumerable = obj as System.Collections.IEnumerable;
                    if (enumerable != null)
                    {
                        var items = enumerable.Cast<ObjectAccessor>().ToArray();
                        // Same rules as the EN object list: an empty input skips Initialize, and
                        // the first item's context is used for all objects.
                        if (items.Length != 0)
                            objects.Initialize(items.Select(o => o.Object), items[0].Context, null);
                    }
                    return objects;
                }));

            types.Add(DefaultSupportedType.HierarchyLink, CreateTypeDescription<Подключение>(
                obj =>
                {
                    var hlAccessor = obj as HierarchyLinkAccessor;
                    return hlAccessor == null ? null : Подключение.CreateInstance(hlAccessor.HierarchyLink, hlAccessor.Context);
                }));

            types.Add(DefaultSupportedType.HierarchyLinkList, CreateTypeDescription<Подключения>(
                obj =>
                {
                    var objects = new Подключения();
                    var enumerable = obj as System.Collections.IEnumerable;
                    if (enumerable != null)
                    {
                        var items = enumerable.Cast<HierarchyLinkAccessor>().ToArray();
                        if (items.Any())
                            objects.Initialize(items.Select(o => o.HierarchyLink), items[0].Context);
                    }
                    return objects;
                }));

            types.Add(DefaultSupportedType.InputDialog, CreateTypeDescription<ДиалогВвода>());

            types.Add(DefaultSupportedType.SignatureObject, CreateTypeDescription<Подпись>(
                obj =>
                {
                    var sAccessor = obj as SignatureAccessor;
                    return sAccessor == null ? null : Подпись.CreateInstance(sAccessor.Signature, sAccessor.Context);
                }));

            types.Add(DefaultSupportedType.SignatureObjectList, CreateTypeDescription<Подписи>());

            types.Add(DefaultSupportedType.SignatureType, CreateTypeDescription<ТипПодписи>(
                obj =>
                {
                    var stAccessor = obj as SignatureTypeAccessor;
                    return stAccessor == null ? null : ТипПодписи.CreateInstance(stAccessor.SignatureType, stAccessor.Context);
                }));

            types.Add(DefaultSupportedType.SignatureTypeList, CreateTypeDescription<ТипыПодписей>());

            // As in EN, the input is ignored and the wrapper always starts from
            // AccessDirection.Default; ТипМаски below starts from MaskType.Simple.
            types.Add(DefaultSupportedType.AccessDirection, CreateTypeDescription<НаправлениеДоступа>(
                obj => НаправлениеДоступа.CreateInstance(AccessDirection.Default)));

            types.Add(DefaultSupportedType.MaskType, CreateTypeDescription<ТипМаски>(
                obj => ТипМаски.CreateInstance(MaskType.Simple)));
            
            // Same null rule as the EN mail task converter, but wraps the task in Задание.
            types.Add(DefaultSupportedType.MailTask, CreateTypeDescription<Задание>(
                obj =>
                {
                    var mailTaskAccessor = obj as MailTaskAccessor;
                    if (mailTaskAccessor == null)
                        return null;
            
                    return Задание.CreateInstance(
                        mailTaskAccessor.MailTask,
                        mailTaskAccessor.Context);
                }));
        }
    }
}
