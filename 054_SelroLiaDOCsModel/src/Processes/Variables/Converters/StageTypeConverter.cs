/*
 * Maps process stages to and from a name, Guid or integer Id by searching the Stages list of the
 * ServerConnection supplied as context.Instance. A Stage value passes through unchanged in either
 * direction when the requested type can hold it. Unknown keys yield null rather than an exception,
 * while unsupported source or destination types raise InvalidOperationException. The remaining
 * TypeConverter features are turned off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Stages;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
	internal sealed class StageTypeConverter : TypeConverter
	{
		private StageTypeConverter()
		{
		}

		/// <summary>
		/// The type fields and both type sets are filled once, when the class is first touched.
		/// </summary>
		static StageTypeConverter()
		{
			_stringType = typeof(string);
			_guidType = typeof(Guid);
			_intType = typeof(int);
			_stageType = typeof(Stage);

			Instance = new StageTypeConverter();

			_toTypes = new HashSet<Type>
			{
				_stringType,
				_guidType,
				_intType,
			};

			_fromTypes = new HashSet<Type>
			{
				_stringType,
				_guidType,
				_intType,
			};
		}

		public static StageTypeConverter Instance { get; }

		public sealed override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Stage and its subclasses are accepted, plus exactly string, Guid and int. For
			// example, typeof(long) is rejected because the set holds only typeof(int).
			if (_stageType.IsAssignableFrom(sourceType) || _fromTypes.Contains(sourceType))
				return true;

			return false;
		}

		public sealed override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// A null destination fails both tests and returns false.
			if (_toTypes.Contains(destinationType) || destinationType != null && destinationType.IsAssignableFrom(_stageType))
				return true;

			return false;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// This check runs before the context check, so converting a Stage needs no connection.
			if (value is Stage)
				return value;

			if (context == null)
				throw new ArgumentNullException("context");

			var connection = context.Instance as ServerConnection ?? throw new ArgumentNullException("connection");

			if (value == null)
				throw new ArgumentNullException("value");

			Type type = value.GetType();

			// This uses the one-argument overload, which goes through this class's override with a
			// null context.
			if (!CanConvertFrom(type))
				throw new InvalidOperationException(type.FullName);

            List<Stage> stages = connection.Stages;

            if (type == _stringType)
            {
                var name = (string)value;

                // The name match ignores case, so the string "draft" finds a stage named "Draft".
                // If two stages match, the first in list order wins.
                return stages.FirstOrDefault(s => string.Compare(s.Name, name, true) == 0);
            }

            if (type == _guidType)
            {
                var guid = (Guid)value;

                return stages.FirstOrDefault(s => s.Guid == guid);
            }

            if (type == _intType)
            {
                int id = (int)value;

                // An Id that matches no stage yields null.
                return stages.FirstOrDefault(s => s.Id == id);
            }
            
            throw new NotSupportedException(type.FullName);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (!(value is Stage stage))
				throw new InvalidOperationException();

			if (!CanConvertTo(context, destinationType))
				throw new InvalidOperationException(destinationType.FullName);

			if (destinationType != null)
			{
				// When the destination is object or Stage, the value itself is returned without a
				// lookup.
				if (destinationType.IsAssignableFrom(_stageType))
					return value;
			}

			if (destinationType == _stringType)
			{
				return stage.ToString();
			}

			if (destinationType == _intType)
			{
				// int and Guid destinations give the stage's Id and Guid, the same keys
				// ConvertFrom searches by.
				return stage.Id;
			}

			if (destinationType == _guidType)
			{
				return stage.Guid;
			}

			throw new NotSupportedException(destinationType?.FullName);
		}

		/// <summary>
		/// Instance creation, property listing, standard values and validation are all unsupported.
		/// The Supported queries return false and the others throw.
		/// </summary>
		public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
		{
			throw new NotSupportedException();
		}

		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			return false;
		}

		public override System.ComponentModel.PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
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

		private static readonly HashSet<Type> _toTypes;
        private static readonly HashSet<Type> _fromTypes;

		private static readonly Type _stringType;
		private static readonly Type _guidType;
		private static readonly Type _intType;

        private static readonly Type _stageType;
	}
}
