using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Attributes;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Tasks;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    /// <summary>
    /// Работа с номенклатурными объектами.
    /// </summary>
    public class NomenclatureReferenceAccessor : MarshalByRefObject
    {
        /// <summary>
        /// Set only in Initialize; every member that uses it fails with a null reference if
        /// Initialize has not run.
        /// </summary>
        private NomenclatureReference _nomenclatureReference;

        internal NomenclatureReferenceAccessor() { }

        internal MacroContext Context { get; private set; }

        internal void Initialize(MacroContext macroContext)
        {
            Context = macroContext;
            // Registration comes before the reference is built, so the accessor is already known
            // to the context even if building the reference throws.
            Context.Register(this);
            _nomenclatureReference = new NomenclatureReference(macroContext.Connection);
        }

        private ReferenceObject CreateNomenclatureObject(string classObjectName, ObjectAccessor parentObject = null)
        {
            // An unknown class name throws ArgumentException carrying the name itself, rather than
            // returning null to the macro.
            var nomenclatureType = _nomenclatureReference.Classes.Find(classObjectName)
                ?? throw new ArgumentException(classObjectName);
            // A null parent creates a root object; otherwise the parent's underlying object
            // becomes the owner.
            return _nomenclatureReference.CreateReferenceObject(parentObject?.Object, nomenclatureType);
        }

        /// <summary>
        /// Ресурс действует бесконечно.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        #region LinkObject

        /// <summary>
        /// [Устарело] Подключает указанный объект к данной запись.
        /// </summary>
        /// <param name="refObj">Подключаемый объект.</param>
        [Info(Language.EN, "LinkObject (object)", EndsWithSemicolon = true)]
        [Obsolete]
        public RefObj LinkObject(RefObj refObj) => LinkObject(refObj, (RefObj)null);

        /// <summary>
        /// [Устарело] Подключает указанный объект, который станет владельцем этого объекта.
        /// </summary>
        /// <param name="refObj">Подключаемый объект.</param>
        /// <param name="parentObject">Родительская запись - объект.</param>
        [Info(Language.EN, "LinkObject (object, parent object)", EndsWithSemicolon = true)]
        [Obsolete]
        public RefObj LinkObject(RefObj refObj, RefObj parentObject)
        {
            // A parent that is not a NomenclatureObject becomes null through the cast, so the item
            // is created with no owner instead of failing.
            var referenceObject = _nomenclatureReference.CreateNomenclatureObject(
                refObj.Object,
                parentObject?.Object as NomenclatureObject);
            return RefObj.CreateInstance(referenceObject, Context);
        }

        #endregion

        #region CreateObject

        /// <summary>
        /// Создает новый объект заданного типа.
        /// </summary>
        /// <param name="className">Имя родительского класса создаваемого объекта.</param>
        [Info(Language.EN, "CreateObject (className)", EndsWithSemicolon = true)]
        public RefObj CreateObject(string className) => CreateObject(className, (RefObj)null);

        /// <summary>
        /// Создает новый объект заданного типа, который станет владельцем этого объекта.
        /// </summary>
        /// <param name="className">Имя родительского класса создаваемого объекта.</param>
        /// <param name="parentObject">Родительская запись - объект.</param>
        [Info(Language.EN, "CreateObject (className, parent object)", EndsWithSemicolon = true)]
        public RefObj CreateObject(string className, RefObj parentObject)
        {
            var referenceObject = CreateNomenclatureObject(className, parentObject);
            var refObj = RefObj.CreateInstance(referenceObject, Context);
            refObj.OnCreated();
            return refObj;
        }

        #endregion

        #region Подключить

        /// <summary>
        /// [Устарело] Подключает указанный объект к данной запись.
        /// </summary>
        /// <param name="объект">Подключаемый объект.</param>
        [Info(Language.RU, "Подключить (объект)", EndsWithSemicolon = true, Key = nameof(LinkObject))]
        [Obsolete]
        public Объект Подключить(Объект объект) => Подключить(объект, (Объект)null);

        /// <summary>
        /// [Устарело] Подключает указанный объект, который станет владельцем этого объекта.
        /// </summary>
        /// <param name="объект">Подключаемый объект.</param>
        /// <param name="родительскийОбъект">Родительская запись - объект.</param>
        [Info(Language.RU, "Подключить (объект, родительский объект)", EndsWithSemicolon = true, Key = nameof(LinkObject))]
        [Obsolete]
        public Объект Подключить(Объект объект, Объект родительскийОбъект)
        {
            // As in LinkObject, a parent that is not a NomenclatureObject becomes null through the
            // cast and the item is created without an owner.
            var referenceObject = _nomenclatureReference.CreateNomenclatureObject(
                объект.Object,
                родительскийОбъект?.Object as NomenclatureObject);
            return Объект.CreateInstance(referenceObject, Context);
        }

        #endregion

        #region СоздатьОбъект

        /// <summary>
        /// Создает новый объект заданного типа.
        /// </summary>
        /// <param name="имяТипа">Имя родительского типа создаваемого объекта.</param>
        [Info(Language.RU, "СоздатьОбъект (имяТипа)", EndsWithSemicolon = true, Key = nameof(CreateObject))]
        public Объект СоздатьОбъект(string имяТипа) => СоздатьОбъект(имяТипа, null);

        /// <summary>
        /// Создает новый объект заданного типа, который станет владельцем этого объекта.
        /// </summary>
        /// <param name="имяТипа">Имя родительского типа создаваемого объекта.</param>
        /// <param name="родительскийОбъект">Родительская запись - объект.</param>
        [Info(Language.RU, "СоздатьОбъект (имяТипа, родительский объект)", EndsWithSemicolon = true, Key = nameof(CreateObject))]
        public Объект СоздатьОбъект(string имяТипа, Объект родительскийОбъект)
        {
            // Objects made by the Russian СоздатьОбъект get OnCreated, as do those made by the
            // English CreateObject, so the two names act the same.
            var referenceObject = CreateNomenclatureObject(имяТипа, родительскийОбъект);
            var объект = Объект.CreateInstance(referenceObject, Context);
            объект.OnCreated();
            return объект;
        }

        #endregion
    }
}
