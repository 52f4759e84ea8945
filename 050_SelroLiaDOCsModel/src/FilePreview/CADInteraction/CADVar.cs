/*
 * Value types for structure elements and their types: a variable record, element values and type
 * default values, and a collection for each. Each value carries a CADParameterInfo through the
 * abstract CADBaseValue. An element value can hold an enum choice, an object, a string and an
 * attached variable at the same time, and nothing here keeps them consistent. Type values hold the
 * matching defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    /// <summary>
    /// Описывает переменную
    /// </summary>
    [Serializable]
    public class CADVar : IVariable
    {
        /// <summary>
        /// IsText is not tied to TextValue or RealValue here; both stay settable whatever it says.
        /// </summary>
        public string Name { get; set; }
        public string TextValue { get; set; }
        public double RealValue { get; set; }
        public bool IsText { get; set; }
        public bool IsExternal;
        public bool IsHidden;
        public string Comment { get; set;}
        public string Expression;
    }

    /// <summary>
    /// Описывает данные об элементе структуры
    /// </summary>
    [Serializable]
    public class CADElementValue : CADBaseValue
    {
        /// <summary>
        /// The parameter info is stored without a null check and can be replaced later through
        /// ParameterInfo.
        /// </summary>
        public CADElementValue(CADParameterInfo parameterInfo)
        {
            ParameterInfo = parameterInfo;
        }

        /// <summary>
        /// Refers to a type value rather than an element value, so an enum choice points at one of
        /// the type's defined values.
        /// </summary>
        public CADElementTypeValue EnumValue { get; set; }
        public object ValueAsObject { get; set; }
        public string ValueAsString { get; set; }
        public CADVar AttachedVariable { get; set; }
    }

    /// <summary>
    /// Коллекция <see cref="CADElementValue"/>
    /// </summary>
    [Serializable]
    public class CADElementValueCollection : ICollection<CADElementValue>
    {
        /// <summary>
        /// Neither CADElementValue nor CADBaseValue overrides Equals, so the set drops only a
        /// repeated add of the same instance. Two values for the same parameter both stay.
        /// </summary>
        private readonly HashSet<CADElementValue> _collection = new HashSet<CADElementValue>();

        /// <summary>
        /// Gives no signal when an item already present is ignored.
        /// </summary>
        public void Add(CADElementValue item)
        {
            _collection.Add(item);
        }

        public void Clear()
        {
            _collection.Clear();
        }

        public bool Contains(CADElementValue item)
        {
            return _collection.Contains(item);
        }

        public void CopyTo(CADElementValue[] array, int arrayIndex)
        {
            _collection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _collection.Count; }
        }

        public bool IsReadOnly
        {
            // Always false, so callers can add, remove and clear at any time.
            get { return false; }
        }

        public bool Remove(CADElementValue item)
        {
            return _collection.Remove(item);
        }

        /// <summary>
        /// The order is the set's own and is unspecified.
        /// </summary>
        public IEnumerator<CADElementValue> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Описывает данные об элементе типа структуры
    /// </summary>
    [Serializable]
    public class CADElementTypeValue : CADBaseValue
    {
        /// <summary>
        /// Same pattern as CADElementValue: the parameter is stored as given.
        /// </summary>
        public CADElementTypeValue(CADParameterInfo parameterInfo)
        {
            ParameterInfo = parameterInfo;
        }

        /// <summary>
        /// Self-typed, so an enum default is another CADElementTypeValue.
        /// </summary>
        public CADElementTypeValue DefaultEnumValue { get; set; }
        public object DefaultValueAsObject { get; set; }
        public string DefaultValueAsString { get; set; }
    }

    /// <summary>
    /// Коллекция <see cref="CADElementTypeValue"/>
    /// </summary>
    [Serializable]
    public class CADElementTypeValueCollection : ICollection<CADElementTypeValue>
    {
        /// <summary>
        /// Reference equality applies here too, so values with equal content are kept separately.
        /// </summary>
        private readonly HashSet<CADElementTypeValue> _collection = new HashSet<CADElementTypeValue>();

        public void Add(CADElementTypeValue item)
        {
            _collection.Add(item);
        }

        public void Clear()
        {
            _collection.Clear();
        }

        public bool Contains(CADElementTypeValue item)
        {
            return _collection.Contains(item);
        }

        public void CopyTo(CADElementTypeValue[] array, int arrayIndex)
        {
            _collection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _collection.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(CADElementTypeValue item)
        {
            return _collection.Remove(item);
        }

        public IEnumerator<CADElementTypeValue> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Описывает данные о значении для атрибута объекта ЖЦИ
    /// </summary>
    [Serializable]
    public abstract class CADBaseValue
    {
        /// <summary>
        /// Has a public setter, so the value passed to a constructor can be overwritten later.
        /// </summary>
        public CADParameterInfo ParameterInfo { get; set; }
    }
}
