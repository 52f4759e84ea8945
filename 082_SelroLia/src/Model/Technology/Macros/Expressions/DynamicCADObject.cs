using System;
using System.Dynamic;
using System.Linq;
using System.Security.Permissions;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.Model.Technology.References;

namespace SelroLia.Model.Technology.Macros.Expressions
{
    /// <summary>
    /// Динамическая обёртка для объекта класса <see cref="CADObject"/>.
    /// </summary>
    [Serializable]
    public class DynamicCADObject : DynamicObject, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Key under which the wrapped object is stored in serialization data; GetObjectData and
        /// the deserialization constructor must use the same key or the object cannot be restored.
        /// </summary>
        private const string _encapsulatedcadobject = @"encapsulatedCADObject";

        /// <summary>
        /// Инкапсулируемый объект.
        /// </summary>
        private CADObject _encapsulatedCADObject;

        /// <summary>
        /// Создание объекта динамической обёртки.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public DynamicCADObject(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Deserialization path: restores the wrapped object from the same key that
            // GetObjectData writes, so renaming the constant breaks previously serialized data.
            _encapsulatedCADObject = (CADObject)info.GetValue(_encapsulatedcadobject, typeof(CADObject));
        }

        /// <summary>
        /// Создание объекта динамической обёртки.
        /// </summary>
        /// <param name="obj">Инкапсулируемый объект.</param>
        public DynamicCADObject(CADObject obj)
        {
            // A wrapper never holds null; TryGetMember and GetDynamicMemberNames dereference the
            // object without checks.
            _encapsulatedCADObject = obj ?? throw new ArgumentNullException(nameof(obj));
        }

        /// <summary>
        /// Перечень имен параметров объекта-чертежа.
        /// </summary>
        /// <returns>Перечень имен параметров объекта-чертежа.</returns>
        public override System.Collections.Generic.IEnumerable<string> GetDynamicMemberNames()
        {
            // Member names come from the object's own property list, so the set of dynamic members
            // changes with the object's CAD type.
            return _encapsulatedCADObject.CADObjectInfo.Properties.Select(propertyInfo => propertyInfo.Name);
        }

        /// <summary>
        /// Попытка получить значения параметра объекта-чертежа по имени.
        /// </summary>
        /// <param name="binder">Объект получения свойства.</param>
        /// <param name="result">Результат извлечения..</param>
        /// <returns>До истины в случае успеха, иначе ложь.</returns>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Names are compared ordinally and case-sensitively. SingleOrDefault throws if two
            // properties share a name, and yields null when none matches; GetPropertyValue then
            // decides the outcome for an unknown name.
            SelroLia.DOCs.Model.FilePreview.CADInteraction.CADObjectPropertyInfo propertyInfo = _encapsulatedCADObject.CADObjectInfo.Properties.SingleOrDefault(property => string.Compare(property.Name, binder.Name) == 0);

            return _encapsulatedCADObject.GetPropertyValue(propertyInfo, out result);
        }

        /// <summary>
        /// Приведение к типу <see cref="DynamicCADObject"/>.
        /// </summary>
        /// <param name="obj">Приводимый объект.</param>
        public static explicit operator DynamicCADObject(CADObject obj)
        {
            // Null maps to null rather than throwing, unlike the constructor, so a cast may be
            // applied to a missing object.
            if (obj == null)
            {
                return null;
            }
            else
            {
                return new DynamicCADObject(obj);
            }
        }

        /// <summary>
        /// Приведение к типу <see cref="CADObject"/>.
        /// </summary>
        /// <param name="dobj">Приводимый объект.</param>
        public static explicit operator CADObject(DynamicCADObject dobj)
        {
            // Symmetric with the other cast: a null wrapper converts to null instead of throwing.
            if (dobj == null)
            {
                return null;
            }
            else
            {
                return dobj._encapsulatedCADObject;
            }
        }

        /// <summary>
        /// Получение объекта сериализации.
        /// </summary>
        /// <param name="info">Объект сериализации.</param>
        /// <param name="context">Контекст сериализации.</param>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue(_encapsulatedcadobject, _encapsulatedCADObject);
        }
    }
}
