/*
 * Wraps the converter that TypeDescriptor returns for a type, keeping one wrapper per type in a
 * static cache that GetInstance fills. GetConverter resolves a type's converter by first checking
 * ProcessVariable.ValueConverters and otherwise falling back to the cached native wrapper. The
 * members not about conversion report that they are unsupported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using SelroLia.DOCs.Model.Processes.Variables.Converters;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
	internal sealed class NativeTypeConverterWrapper : TypeConverterWrapper
	{
        private readonly Type _type;
        
        private readonly TypeConverter _nativeConverter;

        /// <summary>
        /// The constructor is private, so every wrapper is created inside GetInstance under the
        /// lock. The native converter is fetched once here and then reused.
        /// </summary>
        private NativeTypeConverterWrapper(Type type)
        {
            _type = type;
            _nativeConverter = TypeDescriptor.GetConverter(type);
        }

        internal override TypeConverter NativeConverter
        {
            get { return _nativeConverter; }
        }

        internal override Type NativeType
        {
            get { return _type; }
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            throw new NotSupportedException();
        }

        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            throw new NotSupportedException();
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            throw new NotSupportedException();
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            throw new NotSupportedException();
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            throw new NotSupportedException();
        }
	    
        /// <summary>
        /// A plain Dictionary guarded by a lock on itself, so concurrent callers of GetInstance
        /// share it with synchronization.
        /// </summary>
        private static readonly Dictionary<Type, NativeTypeConverterWrapper> _instances = new Dictionary<Type, NativeTypeConverterWrapper>();
        
		internal static NativeTypeConverterWrapper GetInstance(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            NativeTypeConverterWrapper typeConverter;
            // Lookup and insert happen under one lock, so two threads asking for a new type get
            // the same wrapper. Without the lock, both could reach Add, and the second call would
            // throw for the duplicate key.
            lock (_instances)
            {
                if (_instances.TryGetValue(type, out typeConverter))
                {
                    return typeConverter;
                }

                NativeTypeConverterWrapper converter = new NativeTypeConverterWrapper(type);
                _instances.Add(type, converter);
                return converter;
            }
        }

        /// <summary>
        /// For example, a type with an entry in ValueConverters gets that converter. An
        /// unregistered type such as int gets the wrapper around TypeDescriptor's converter, which
        /// is created on first request and reused afterwards.
        /// </summary>
        protected override TypeConverter GetConverter(Type type)
        {
            if (!ProcessVariable.ValueConverters.TryGetValue(type, out var converter))
            {
                return GetInstance(type);
            }

            return converter;
        }
    }
}
