using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Resources;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    /// <summary>
    /// Базовый класс аксессоров для параметров объектов-чертежей.
    /// </summary>
    public abstract class BaseCADObjectParameterAccessor : MarshalByRefObject
    {
        /// <summary>
        /// Делегат создания аксессора к чертежу.
        /// </summary>
        /// <param name="obj">Объект-чертеж.</param>
        /// <returns>Созданный аксессор к чертежу.</returns>
        protected delegate BaseCADObjectParameterAccessor CADObjectParameterAccessorCreator(CADObject obj);

        /// <summary>
        /// Словарь классов аксессоров для параметров объектов-чертежей по <see cref="CADObjectTypes"/>.
        /// </summary>
        private static Dictionary<CADObjectTypes, CADObjectParameterAccessorCreator> _creators;

        /// <summary>
        /// The static constructor fills the registry before any cast can run. Each RegisterCreator
        /// throws on a duplicate, so a type registered twice fails type initialization.
        /// </summary>
        static BaseCADObjectParameterAccessor()
        {
            _creators = new Dictionary<CADObjectTypes, CADObjectParameterAccessorCreator>();

            #region Инициализация аксессоров объектов-чертежей

            CADDimParameterAccessor.RegisterCreator();
            CADRoughnessParameterAccessor.RegisterCreator();
            CADTextParameterAccessor.RegisterCreator();
            CADAreaParameterAccessor.RegisterCreator();
            
            #endregion
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BaseCADObjectParameterAccessor"/>.
        /// </summary>
        /// <param name="obj">Объект чертежа, для которого необходимо создать аксессор.</param>
        internal BaseCADObjectParameterAccessor(CADObject obj)
        {
            CADObj = obj;
        }

        /// <summary>
        /// Получатель параметров объекта-чертежа.
        /// </summary>
        /// <value>Получатель параметров объекта-чертежа.</value>
        public CADValuesReceiver CADValuesReceiver { get; set; }

        /// <summary>
        /// Объект чертежа.
        /// </summary>
        protected CADObject CADObj { get; }

        /// <summary>
        /// Определяет оператор неявного приведения объекта класса <see cref="CADObject"/> к аксессору объекта-чертежа.
        /// </summary>
        /// <param name="obj">Объект которого необходимо преобразовать.</param>
        public static implicit operator BaseCADObjectParameterAccessor(CADObject obj)
        {
            // A null object and a CAD type with no registered accessor both convert to null.
            // Callers must check the result.
            if (obj == null)
            {
                return null;
            }

            if (!_creators.TryGetValue(obj.CADType, out CADObjectParameterAccessorCreator creator))
            {
                return null;
            }

            return creator(obj);
        }

        /// <summary>
        /// Возвращает значение, которое определяет, будет ли удаленный объект отключен для каждого переданного параметра
        /// </summary>
        /// <returns>null если удаленный объект должен быть отключен для каждого параметра в соответствии с конкретным параметром.</returns>
        public override Object InitializeLifetimeService()
        {
            // An infinite lease keeps remote accessors alive while macro code uses them.
            return null;
        }

        /// <summary>
        /// Регистрация делегата создания аксессора к чертежу.
        /// </summary>
        /// <param name="type">Тип объекта-чертежа для которого регистрируется аксессор.</param>
        /// <param name="creator">Создатель аксессора для данного типа.</param>
        /// <returns>Возвращает истину, если удача.</returns>
        protected static bool RegisterCreator(CADObjectTypes type, CADObjectParameterAccessorCreator creator)
        {
            // Registration is first-wins: a duplicate type or a null creator returns false and
            // leaves the existing entry in place.
            if (!_creators.ContainsKey(type) && creator != null)
            {
                _creators.Add(type, creator);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Разрегистрация делегата создания аксессора к чертежу.
        /// </summary>
        /// <param name="type">Тип объекта-чертежа для которого регистрируется аксессор.</param>
        /// <returns>Возвращает истину, если удача.</returns>
        protected static bool UnRegisterCreator(CADObjectTypes type)
        {
            return _creators.Remove(type);
        }
    }
}
