using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    /// <summary>
    /// Базовый класс доступа для работы с копиями справочных объектов в компонентах структуры
    /// </summary>
    public abstract class CopySetAccessor : MarshalByRefObject, ICollection<ObjectAccessor>
    {
        internal delegate T CreateInstanceDelegate<out T>(ReferenceObjectCopySet copySet, MacroContext context) where T : CopySetAccessor;

        private ReferenceObjectCopySet _copySet;
        private MacroContext _context;
        private List<ObjectAccessor> _objects;

        internal void Initialize<T>(ReferenceObjectCopySet copySet, MacroContext context, ObjectAccessor.CreateInstanceDelegate<T> createAccessor)
            where T : ObjectAccessor
        {
            _copySet = copySet;
            _context = context;
            // The accessor list is built once from the copy set as it stands now, so records added
            // to the set later are not seen by Count, the enumerator, GetCopy or Owner, while
            // Contains asks the set itself and does see them.
            _objects = copySet.Select(ro => (ObjectAccessor)createAccessor(ro, context, null)).ToList();

            // Registration comes last, once the fields are set, so the context sees a fully built
            // accessor.
            _context.Register(this);
        }

        private T GetNewObject<T>(ObjectAccessor objectAccessor) where T : ObjectAccessor
        {
            // The copy set maps the original's record to its new record; the accessor is then
            // looked up by reference among those built in Initialize.
            var ro = _copySet.GetNewObject(objectAccessor.Object);

            // Yields null when there is no copy, or when the accessor found is not of type T; a
            // null prototype throws here.
            return _objects.FirstOrDefault(o => o.Object == ro) as T;
        }

        private T GetOwner<T>() where T : ObjectAccessor
        {
            // Null when the owner record is not among the copied records or its accessor is not of
            // type T.
            return _objects.FirstOrDefault(o => o.Object == _copySet.Owner) as T;
        }

        /// <summary>
        /// Время жизни доступа к коллекции бессрочное (для избежания NET Remoting)
        /// </summary>
        public override object InitializeLifetimeService()
        {
            // A null lease never expires, so a script that holds this collection across a remoting
            // boundary keeps a live proxy for as long as it runs.
            return null;
        }

        /// <summary>
        /// Копирует элементы коллекции в массив, начиная с массива элемента <paramref name="arrayIndex"/>
        /// </summary>
        public void CopyTo(ObjectAccessor[] array, int arrayIndex)
        {
            _objects.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Количество элементов в коллекции
        /// </summary>
        public int Count
        {
            get { return _objects.Count; }
        }

        /// <summary>
        /// The collection is read-only for scripts: Add, Remove and Clear always throw, and
        /// IsReadOnly reports true.
        /// </summary>
        void ICollection<ObjectAccessor>.Add(ObjectAccessor item)
        {
            throw new NotSupportedException();
        }

        bool ICollection<ObjectAccessor>.IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Возвращает перечислитель для коллекции
        /// </summary>
        public IEnumerator<ObjectAccessor> GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        bool ICollection<ObjectAccessor>.Remove(ObjectAccessor item)
        {
            throw new NotSupportedException();
        }

        void ICollection<ObjectAccessor>.Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Возвращает копию объекта, созданного в результате копирования
        /// </summary>
        /// <param name="prototype">Объект-прототип</param>
        [Info(Language.EN, "Get Copy")]
        public RefObj GetCopy(ObjectAccessor prototype)
        {
            return GetNewObject<RefObj>(prototype);
        }

        /// <summary>
        /// Сохраняет изменения
        /// </summary>
        [Info(Language.EN)]
        public bool Save()
        {
            // The context is told that changing ends before the set commits, so this notice is
            // sent even if EndChanges then returns false or throws.
            _context.OnEndChanging(this);
            return _copySet.EndChanges();
        }

        /// <summary>
        /// Отменяет изменения
        /// </summary>
        [Info(Language.EN, "CancelChanges")]
        public void CancelChanges()
        {
            _copySet.CancelChanges();
        }

        /// <summary>
        /// Возвращает признак, что копии копируются в данный момент
        /// </summary>
        [Info(Language.EN)]
        public bool Changing
        {
            get { return _copySet.Changing; }
        }

        /// <summary>
        /// Владелец объекта, с которым связаны копии
        /// </summary>
        [Info(Language.EN)]
        public RefObj Owner
        {
            get
            {
                return GetOwner<RefObj>();
            }
        }

        /// <summary>
        /// Возвращает признак, что коллекция содержит объект <paramref name="refObj"/>
        /// </summary>
        [Info(Language.EN, "Contains")]
        public bool Contains(ObjectAccessor refObj)
        {
            // Checks the underlying copy set, not the accessor list; a null argument throws.
            return _copySet.Contains(refObj.Object);
        }

        #region Макросный интерфейс v.24

        /// <summary>
        /// Возвращает копию объекта, созданного в результате копирования
        /// </summary>
        /// <param name="прототип">Объект-прототип</param>
        [Info(Language.RU, "Получить копию", Key = "GetCopy")]
        public Объект ПолучитьКопию(ObjectAccessor прототип)
        {
            // Same lookup as GetCopy, but it returns an Объект, so with an accessor built from
            // RefObj the result is null.
            return GetNewObject<Объект>(прототип);
        }

        /// <summary>
        /// Сохраняет изменения
        /// </summary>
        [Info(Language.RU, Key = "Save")]
        public bool Сохранить()
        {
            return Save();
        }

        /// <summary>
        /// Отменяет изменения
        /// </summary>
        [Info(Language.RU, "Отменить изменения", Key = "CancelChanges")]
        public void ОтменитьИзменения()
        {
            CancelChanges();
        }

        /// <summary>
        /// Возвращает признак, что копии копируются в данный момент
        /// </summary>
        [Info(Language.RU, Key = "Changing")]
        public bool Редактируется
        {
            get { return Changing; }
        }

        /// <summary>
        /// Владелец объекта, с которым связаны копии
        /// </summary>
        [Info(Language.RU, Key = "Owner")]
        public Объект Владелец
        {
            get
            {
                // Returns null when the collection was built with RefObj accessors, since the cast
                // to Объект fails.
                return GetOwner<Объект>();
            }
        }

        /// <summary>
        /// Возвращает признак, что коллекция содержит объект <paramref name="объект"/>
        /// </summary>
        [Info(Language.RU, "Содержит", Key = "Contains")]
        public bool Содержит(ObjectAccessor объект)
        {
            return Contains(объект);
        }

        #endregion
    }

    /// <summary>
    /// Класс доступа для работы со копиями справочных объектов
    /// </summary>
    [TypeInfo(Language.EN, "Copied Objects")]
    public class CopiedObjects : CopySetAccessor
    {
        /// <summary>
        /// Wraps each copied record in a RefObj accessor, so GetCopy and Owner return objects and
        /// the Russian forms return null.
        /// </summary>
        internal CopiedObjects(ReferenceObjectCopySet copySet, MacroContext context)
        {
            Initialize<RefObj>(copySet, context, RefObj.CreateInstance);
        }

        internal static CopiedObjects CreateInstance(ReferenceObjectCopySet copySet, MacroContext context)
        {
            return new CopiedObjects(copySet, context);
        }
    }
}
