/*
 * Abstract base for process variables: static tables, keyed by the value's CLR type, supply value
 * and serialization converters, accessor factories, unwrappers and comparison-operator sets for
 * scalar and array variables. Create resolves a type name through a shared cache, builds a
 * ProcessVariable<T> or ProcessVariableArray<T> for it and attaches the server connection.
 * Property setters skip equal values and otherwise raise IsChanged, a flag that stays true until
 * SetChanged or a constructor clears it. BeginChanges snapshots Name and Value, and EndChanges or
 * CancelChanges must follow. XML reading and writing handle the shared attributes, then pass the
 * reader or writer on to ReadXml or WriteXml.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.DropdownListValues;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Processes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Native;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.Processes.Variables.Converters;
using SelroLia.DOCs.Model.Processes.Variables.Support;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Processes.Variables
{
	/// <summary>
	/// Переменная в процессе
	/// </summary>
	public abstract class ProcessVariable :
		Variable,
		IXmlSerializable,
		IReferenceVariable
	{
		#region Поля
		/// <summary>
		/// Dirty flag; the IsChanged setter can only move it from false to true, so only the
		/// constructors and SetChanged put it back to false.
		/// </summary>
		private bool _isChanged;

		/// <summary>
		/// Name and Value snapshot taken by CacheChangeableData at BeginChanges;
		/// RestoreChangeableData and VerifyChanges read it back.
		/// </summary>
		private string _cachedName;
		private object _cachedValue;

		/// <summary>
		/// When not Guid.Empty, ConvertValue rejects ReferenceObject values that belong to a
		/// different reference.
		/// </summary>
		private Guid _referenceGuid;

		/// <summary>
		/// Drop-down list settings; ReadXml and WriteXml store them as the AllowedValuesSource,
		/// AllowedValuesFormula and AllowedValues attributes.
		/// </summary>
		private AllowedValuesSourceType _allowedValuesSource;
		private string _allowedValuesFormula;
		private List<object> _allowedValues;
		#endregion

		#region Классы
		/// <summary>
		/// Named aliases for the CLR types that serve as keys in every static table below, so all
		/// tables refer to the same Type instances.
		/// </summary>
		public static class Types
		{
			/// <summary>
			/// Целое
			/// </summary>
			public static readonly Type Int = typeof( int );

			/// <summary>
			/// Целое большое
			/// </summary>
			public static readonly Type Int64 = typeof( long );

			/// <summary>
			/// Дата и время
			/// </summary>
			public static readonly Type DateTime = typeof( System.DateTime );

			/// <summary>
			/// Строка
			/// </summary>
			public static readonly Type String = typeof( string );

			/// <summary>
			/// Число с плавающей точкой
			/// </summary>
			public static readonly Type Float = typeof( float );

			/// <summary>
			/// Число с плавающей точкой двойной точности
			/// </summary>
			public static readonly Type Double = typeof( double );

			/// <summary>
			/// Десятичное число
			/// </summary>
			public static readonly Type Decimal = typeof( decimal );

			/// <summary>
			/// Логическое
			/// </summary>
			public static readonly Type Boolean = typeof( bool );

			/// <summary>
			/// Уникальный идентификатор
			/// </summary>
			public static readonly Type Guid = typeof( Guid );

			/// <summary>
			/// Объект справочника
			/// </summary>
			public static readonly Type ReferenceObject = typeof( ReferenceObject );

			/// <summary>
			/// Иерархическая ссылка
			/// </summary>
			public static readonly Type HierarchyLink = typeof( ComplexHierarchyLink );

			/// <summary>
			/// Смещение даты и времени параметра
			/// </summary>
			public static readonly Type DateTimeParameterOffset = typeof( DateTimeParameterOffset );

			/// <summary>
			/// Описание справочника
			/// </summary>
			public static readonly Type ReferenceInfo = typeof( ReferenceInfo );

			/// <summary>
			/// Объект класса
			/// </summary>
			public static readonly Type ClassObject = typeof( ClassObject );

			/// <summary>
			/// Этап
			/// </summary>
			public static readonly Type Stage = typeof( Stage );

			/// <summary>
			/// Тип подписи
			/// </summary>
			public static readonly Type SignatureType = typeof( SignatureType );

			/// <summary>
			/// Группа доступа
			/// </summary>
			public static readonly Type AccessGroup = typeof( AccessGroup );

			/// <summary>
			/// Путь к параметру
			/// </summary>
			public static readonly Type ParameterPath = typeof( ParameterPath );

			/// <summary>
			/// Путь к иерархической ссылке
			/// </summary>
			public static readonly Type LinkPath = typeof( LinkPath );

			/// <summary>
			/// Динамический тип
			/// </summary>
			public static readonly Type DynamicType = typeof( DynamicType );

			/// <summary>
			/// Фильтр
			/// </summary>
			public static readonly Type Filter = typeof( FilterType );
		}
		#endregion

		#region Статические поля
		/// <summary>
		/// Поддерживаемые, простые типы
		/// </summary>
		public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>( )
		{
			Types.Int,
			Types.Int64,
			Types.DateTime,
			Types.String,
			Types.Float,
			Types.Double,
			Types.Decimal,
			Types.Boolean,
		};

		/// <summary>
		/// Поддерживаемые, расширенные типы
		/// </summary>
		public static readonly HashSet<Type> SupportedTypesEx = new HashSet<Type>( )
		{
			Types.Guid,
			Types.ReferenceObject,
			Types.HierarchyLink,
			Types.DateTimeParameterOffset,
			Types.ReferenceInfo,
			Types.ClassObject,
			Types.Stage,
			Types.SignatureType,
			Types.AccessGroup,
			Types.ParameterPath,
			Types.LinkPath,
			Types.DynamicType,
			Types.Filter,
		};

		/// <summary>
		/// Типы, которые могут быть параметрами-объектами или иерархическими ссылками
		/// </summary>
		public static readonly HashSet<Type> SupportedReferenceTypes = new HashSet<Type>( )
		{
			Types.ReferenceObject,
			Types.HierarchyLink,
		};

		/// <summary>
		/// Типы, значения для которых могут браться из справочника значений и выведены в выпадающем списке
		/// </summary>
		public static readonly HashSet<Type> SupportedAllowedValuesTypes = new HashSet<Type>( )
		{
			Types.SignatureType,
		};

		/// <summary>
		/// Operators offered for scalar variables whose type has an entry in _comparisonOperations.
		/// </summary>
		internal static ComparisonOperator[] _standardComparisonOperations = new[]
		{
			ComparisonOperator.Equal,
			ComparisonOperator.NotEqual,

			ComparisonOperator.IsNotNull,
			ComparisonOperator.IsNull,

			ComparisonOperator.IsOneOf,
			ComparisonOperator.IsNotOneOf
		};

		/// <summary>
		/// Same as the scalar set but without IsOneOf and IsNotOneOf, for array variables.
		/// </summary>
		internal static ComparisonOperator[] _standardArrayComparisonOperations = new[]
		{
			ComparisonOperator.Equal,
			ComparisonOperator.NotEqual,

			ComparisonOperator.IsNotNull,
			ComparisonOperator.IsNull,
		};

		/// <summary>
		/// Shared by ParameterPath and LinkPath: the cast requires the stored value to be a
		/// ReferencePath, otherwise it throws InvalidCastException; null stays null.
		/// </summary>
		private static readonly Func<object, MacroContext, Language, object> _defaultReferencePathProxy = ( object value, MacroContext context, Language language ) =>
		{
			if ( value != null )
				return new ReferencePathAccessor( (ReferencePath)value, context );

			return null;
		};

		/// <summary>
		/// OfType drops any element that is not a ReferencePath, nulls included, and Select is
		/// deferred, so accessors are created anew each time the result is enumerated.
		/// </summary>
		private static readonly Func<object, MacroContext, Language, object> _defaultReferencePathArrayProxy = ( object value, MacroContext context, Language language ) =>
		{
			if ( value != null )
				return ( ( IEnumerable )value ).OfType<ReferencePath>( ).Select( o => new ReferencePathAccessor( o, context ) );

			return null;
		};

		/// <summary>
		/// Unwraps a value that implements IProxyValue and returns any other value as is; the
		/// context parameter is not used.
		/// </summary>
		private static readonly Func<object, MacroContext, object> _defaultVariableRealValue = ( object value, MacroContext context ) =>
		{
			if ( value == null )
				return null;

			IProxyValue proxyValue = value as IProxyValue;
			if ( proxyValue == null )
				return value;

			return proxyValue.GetRealValue( );
		};

		/// <summary>
		/// Builds a new object[]; items that are not IProxyValue, nulls included, are copied
		/// unchanged. Example: [proxy of A, B] becomes [A, B].
		/// </summary>
		private static readonly Func<object, MacroContext, object> _defaultVariableArrayRealValue = ( object value, MacroContext context ) =>
		{
			if ( value == null )
				return null;

			List<object> realValues = new List<object>( );

			foreach ( object item in ( IEnumerable )value )
			{
				IProxyValue proxyValue = item as IProxyValue;
				if ( proxyValue != null )
					realValues.Add( proxyValue.GetRealValue( ) );
				else
					realValues.Add( item );
			}

			return realValues.ToArray( );
		};

		/// <summary>
		/// Converters that ConvertValue uses to turn incoming values into the variable's type: the
		/// simple types and Guid go through the native wrapper, and the extended types have their
		/// own converters.
		/// </summary>
		internal static readonly Dictionary<Type, TypeConverter> ValueConverters = new Dictionary<Type, TypeConverter>
		{
			{ Types.Int, NativeTypeConverterWrapper.GetInstance( Types.Int ) },
			{ Types.Int64, NativeTypeConverterWrapper.GetInstance( Types.Int64 ) },
			{ Types.DateTime, NativeTypeConverterWrapper.GetInstance( Types.DateTime ) },
			{ Types.String, NativeTypeConverterWrapper.GetInstance( Types.String ) },
			{ Types.Float, NativeTypeConverterWrapper.GetInstance( Types.Float ) },
			{ Types.Double, NativeTypeConverterWrapper.GetInstance( Types.Double ) },
			{ Types.Decimal, NativeTypeConverterWrapper.GetInstance( Types.Decimal ) },
			{ Types.Boolean, NativeTypeConverterWrapper.GetInstance( Types.Boolean ) },
			{ Types.Guid, NativeTypeConverterWrapper.GetInstance(Types.Guid ) },

			{ Types.ReferenceObject, ReferenceObjectTypeConverter.Instance },
			{ Types.HierarchyLink, HierarchyLinkTypeConverter.Instance },
			{ Types.DateTimeParameterOffset, DateTimeParameterOffsetTypeConverter.Instance },
			{ Types.ReferenceInfo, ReferenceInfoTypeConverter.Instance },
			{ Types.ClassObject, ClassObjectTypeConverter.Instance },
			{ Types.Stage, StageTypeConverter.Instance },
			{ Types.SignatureType, SignatureTypeConverter.Instance },
			{ Types.AccessGroup, AccessGroupConverter.Instance },
			{ Types.ParameterPath, ParameterPathConverter.Instance },
			{ Types.LinkPath, LinkPathConverter.Instance },
			{ Types.DynamicType, DynamicTypeConverter.Instance },
			{ Types.Filter, FilterConverter.Instance },
		};

		/// <summary>
		/// Converters that DeserializeValueInternal uses for stored strings; the simple types and
		/// Guid have no entry and fall back to TypeDescriptor.GetConverter.
		/// </summary>
		internal static readonly Dictionary<Type, TypeConverter> SerializationConverters = new Dictionary<Type, TypeConverter>
		{
			{ Types.ReferenceObject, Converters.Serialization.ReferenceObjectTypeConverter.Instance },
			{ Types.HierarchyLink, Converters.Serialization.HierarchyLinkTypeConverter.Instance },
			{ Types.DateTimeParameterOffset, Converters.Serialization.DateTimeParameterOffsetTypeConverter.Instance },
			{ Types.ReferenceInfo, Converters.Serialization.ReferenceInfoTypeConverter.Instance },
			{ Types.ClassObject, Converters.Serialization.ClassObjectTypeConverter.Instance },
			{ Types.Stage, Converters.Serialization.StageTypeConverter.Instance },
			{ Types.SignatureType, Converters.Serialization.SignatureTypeConverter.Instance },
			{ Types.AccessGroup, Converters.Serialization.AccessGroupConverter.Instance },
			{ Types.ParameterPath, Converters.Serialization.ParameterPathConverter.Instance },
			{ Types.LinkPath, Converters.Serialization.LinkPathConverter.Instance },
			{ Types.DynamicType, Converters.Serialization.DynamicTypeConverter.Instance },
			{ Types.Filter, Converters.Serialization.FilterConverter.Instance },
		};

		/// <summary>
		/// Factories that GetProxyValue uses to wrap a scalar value in its macro accessor. Types
		/// with no entry here, such as the simple types, Guid, DateTimeParameterOffset and Filter,
		/// reach macros unwrapped.
		/// </summary>
		internal static readonly Dictionary<Type, Func<object, MacroContext, Language, object>> _variableProxy = new Dictionary<Type, Func<object, MacroContext, Language, object>>
		{
			{
				Types.ReferenceObject,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return context.CreateObject( (ReferenceObject)value, language );

					return null;
				}
			},
			{
				Types.HierarchyLink,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return context.CreateHierarchyLink( (ComplexHierarchyLink)value, language );

					return null;
				}
			},
			{
				Types.ReferenceInfo,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return new ReferenceInfoAccessor( (ReferenceInfo)value, context );

					return null;
				}
			},
			{
				Types.ClassObject,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return new ClassObjectProxyAccessor( (ClassObject)value, context );

					return null;
				}
			},
			{
				Types.Stage,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return new StageAccessor( (Stage)value, context );

					return null;
				}
			},
			{
				Types.SignatureType,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return new SignatureTypeAccessor( (SignatureType)value, context );

					return null;
				}
			},
			{
				Types.AccessGroup,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return new AccessGroupAccessor( (AccessGroup)value, context );

					return null;
				}
			},
			{ Types.ParameterPath, _defaultReferencePathProxy },
			{ Types.LinkPath, _defaultReferencePathProxy },
			{
				Types.DynamicType,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return new DynamicTypeAccessor( (DynamicType)value, context, language );

					return null;
				}
			},
		};

		/// <summary>
		/// Array counterparts of _variableProxy: ReferenceObject and HierarchyLink go through the
		/// context's batch creators, and the other types map each matching element lazily.
		/// </summary>
		private static readonly Dictionary<Type, Func<object, MacroContext, Language, object>> _variableArrayProxy = new Dictionary<Type, Func<object, MacroContext, Language, object>>
		{
			{
				Types.ReferenceObject,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return context.CreateObjects( ( ( IEnumerable )value ).OfType<ReferenceObject>( ), language );

					return null;
				}
			},
			{
				Types.HierarchyLink,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return context.CreateHierarchyLinks( ( ( IEnumerable )value ).OfType<ComplexHierarchyLink>( ), language );

					return null;
				}
			},
			{
				Types.ReferenceInfo,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return ( ( IEnumerable )value ).OfType<ReferenceInfo>( ).Select( o => new ReferenceInfoAccessor( o, context ) );

					return null;
				}
			},
			{
				Types.ClassObject,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return ( ( IEnumerable )value ).OfType<ClassObject>( ).Select( o => new ClassObjectProxyAccessor( o, context ) );

					return null;
				}
			},
			{
				Types.Stage,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return ( ( IEnumerable )value ).OfType<Stage>( ).Select( o => new StageAccessor( o, context ) );

					return null;
				}
			},
			{
				Types.SignatureType,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return ( ( IEnumerable )value ).OfType<SignatureType>( ).Select( o => new SignatureTypeAccessor( o, context ) );

					return null;
				}
			},
			{
				Types.AccessGroup,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return ( ( IEnumerable )value ).OfType<AccessGroup>( ).Select( o => new AccessGroupAccessor( o, context ) );

					return null;
				}
			},
			{ Types.ParameterPath, _defaultReferencePathArrayProxy },
			{ Types.LinkPath, _defaultReferencePathArrayProxy },
			{
				Types.DynamicType,
				( object value, MacroContext context, Language language ) =>
				{
					if ( value != null )
						return ( ( IEnumerable )value ).OfType<DynamicType>( ).Select( o => new DynamicTypeAccessor( o, context, language ) );

					return null;
				}
			},
		};

		/// <summary>
		/// Unwrappers that GetRealValue uses for scalar values; DateTimeParameterOffset, Filter and
		/// the simple types are absent and fall through to the generic IProxyValue check.
		/// </summary>
		private static readonly Dictionary<Type, Func<object, MacroContext, object>> _variableRealValue = new Dictionary<Type, Func<object, MacroContext, object>>
		{
			{ Types.ReferenceObject, _defaultVariableRealValue },
			{ Types.HierarchyLink, _defaultVariableRealValue },
			{ Types.ReferenceInfo,  _defaultVariableRealValue },
			{ Types.ClassObject, _defaultVariableRealValue },
			{ Types.Stage, _defaultVariableRealValue },
			{ Types.SignatureType, _defaultVariableRealValue },
			{ Types.AccessGroup, _defaultVariableRealValue },
			{ Types.ParameterPath, _defaultVariableRealValue },
			{ Types.LinkPath, _defaultVariableRealValue },
			{ Types.DynamicType, _defaultVariableRealValue },
		};

		/// <summary>
		/// Array unwrappers keyed by the same types as _variableRealValue.
		/// </summary>
		private static readonly Dictionary<Type, Func<object, MacroContext, object>> _variableArrayRealValue = new Dictionary<Type, Func<object, MacroContext, object>>
		{
			{ Types.ReferenceObject, _defaultVariableArrayRealValue },
			{ Types.HierarchyLink, _defaultVariableArrayRealValue },
			{ Types.ReferenceInfo,  _defaultVariableArrayRealValue },
			{ Types.ClassObject, _defaultVariableArrayRealValue },
			{ Types.Stage, _defaultVariableArrayRealValue },
			{ Types.SignatureType, _defaultVariableArrayRealValue },
			{ Types.AccessGroup, _defaultVariableArrayRealValue },
			{ Types.ParameterPath, _defaultVariableArrayRealValue },
			{ Types.LinkPath, _defaultVariableArrayRealValue },
			{ Types.DynamicType, _defaultVariableArrayRealValue },
		};

		/// <summary>
		/// Operator sets exist only for DateTimeParameterOffset, ParameterPath and LinkPath; no
		/// other type has an entry in this table or in the array table.
		/// </summary>
		internal static readonly Dictionary<Type, ComparisonOperator[]> _comparisonOperations = new Dictionary<Type, ComparisonOperator[]>
		{
			{ Types.DateTimeParameterOffset, _standardComparisonOperations },
			{ Types.ParameterPath, _standardComparisonOperations },
			{ Types.LinkPath, _standardComparisonOperations },
		};

		internal static readonly Dictionary<Type, ComparisonOperator[]> _comparisonArrayOperations = new Dictionary<Type, ComparisonOperator[]>
		{
			{ Types.DateTimeParameterOffset, _standardArrayComparisonOperations },
			{ Types.ParameterPath, _standardArrayComparisonOperations },
			{ Types.LinkPath, _standardArrayComparisonOperations },
		};

		/// <summary>
		/// Cache from type name to Type, shared across threads. GetOrAdd also stores a null result,
		/// so a name that failed to resolve once is not looked up again and Create throws for it
		/// every time.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Type> _types = new ConcurrentDictionary<string, Type>( );
		#endregion

		#region Конструкторы
		/// <summary>
		/// A new variable starts unchanged.
		/// </summary>
		protected ProcessVariable( )
		{
			_isChanged = false;
		}

		/// <summary>
		/// Copy constructor: the setters called below raise IsChanged, so the flag is cleared again
		/// at the end and the copy starts clean. AllowedValues is copied with ToList, so the copy
		/// gets its own list but shares the elements.
		/// </summary>
		protected ProcessVariable( ProcessVariable source )
			: base( source )
		{
			ReferenceGuid = source.ReferenceGuid;

			AllowedValuesSource = source.AllowedValuesSource;
			AllowedValuesFormula = source.AllowedValuesFormula;
			AllowedValues = source.AllowedValues?.ToList( );

			_isChanged = false;
		}
		#endregion

		#region Свойства
		/// <summary>
		/// Goes through the virtual GetVariableCollection, so subclasses can supply the collection.
		/// </summary>
		public ProcessVariableCollection Variables
		{
			get { return GetVariableCollection( ); }
		}

		/// <summary>
		/// Редактируем ли, данные по переменной
		/// </summary>
		protected bool IsEditing
		{
			// True only between BeginChanges and EndChanges or CancelChanges.
			get;
			private set;
		}

		/// <summary>
		/// Имя
		/// </summary>
		public string Name
		{
			get { return base.Name; }
			set
			{
				// Assigning an equal name returns early so that it does not mark the variable as
				// changed.
				if ( base.Name == value )
					return;

				base.Name = value;

				IsChanged = true;
			}
		}

		/// <summary>
		/// Комментарий
		/// </summary>
		public string Comment
		{
			get { return base.Comment; }
			set
			{
				// Null is compared as an empty string, so assigning null to an empty comment is
				// not a change; for example base.Comment "" with value null returns here.
				if ( base.Comment == ( value ?? string.Empty ) )
					return;

				base.Comment = value;

				IsChanged = true;
			}
		}

		/// <summary>
		/// Guid параметра-объекта или иерархической ссылки
		/// </summary>
		public Guid ReferenceGuid
		{
			get
			{
				return _referenceGuid;
			}
			set
			{
				// Same skip-if-equal guard as Name, so only a real change raises IsChanged.
				if ( _referenceGuid == value )
					return;

				_referenceGuid = value;

				IsChanged = true;
			}
		}

		/// <summary>
		/// Источник значений переменной для выпадающего списка в конструкторе процесса.
		/// </summary>
		public AllowedValuesSourceType AllowedValuesSource
		{
			get
			{
				return _allowedValuesSource;
			}
			set
			{
				// Skip-if-equal guard; a new source marks the variable changed.
				if ( _allowedValuesSource == value )
					return;

				_allowedValuesSource = value;

				IsChanged = true;
			}
		}

		/// <summary>
		/// Формула, определяющая список значений переменной, которые выводятся в выпадающем списке в конструкторе процесса.
		/// </summary>
		public string AllowedValuesFormula
		{
			get
			{
				return _allowedValuesFormula;
			}
			set
			{
				// Ordinal string equality; null and "" count as different here, unlike Comment.
				if ( _allowedValuesFormula == value )
					return;

				_allowedValuesFormula = value;

				IsChanged = true;
			}
		}

		/// <summary>
		/// Список значений переменной, которые выводятся в выпадающем списке в конструкторе процесса.
		/// </summary>
		public List<object> AllowedValues
		{
			get
			{
				return _allowedValues;
			}
			set
			{
				// Reference comparison: assigning another list with the same items still counts as
				// a change, while editing the current list in place does not raise IsChanged.
				if ( _allowedValues == value )
					return;

				_allowedValues = value;
				IsChanged = true;
			}
		}

		internal bool IsNativeType
		{
			// True when ParameterType.GetType returns something for the variable's Type.
			get { return ParameterType.GetType( Type ) != null; }
		}

		/// <summary>
		/// Были ли изменены данные переменной
		/// </summary>
		public bool IsChanged
		{
			get { return _isChanged; }
			internal set
			{
				// Once true, the flag ignores every later assignment, false included; SetChanged
				// is the way to clear it.
				if ( _isChanged )
					return;

				_isChanged = value;
			}
		}
		#endregion

		#region Абстрактные члены
		/// <summary>
		/// Возвращает операции сравнения, доступные для переменной
		/// </summary>
		public abstract IList<ComparisonOperator> GetComparisonOperators( );

		/// <summary>
		/// Преобразует значение к указанному типу
		/// </summary>
		public abstract object ConvertTo( object value, Type destinationType );

		/// <summary>
		/// Можно ли преобразовать значение к указанному типу
		/// </summary>
		public abstract bool CanConvertTo( Type destinationType );

		/// <summary>
		/// Преобразует значение к типу переменной
		/// </summary>
		public abstract object ConvertFrom( object value );

		/// <summary>
		/// Можно ли преобразовать значение указанного типа к типу переменной
		/// </summary>
		public abstract bool CanConvertFrom( Type sourceType );
		#endregion

		#region Статические методы
		/// <summary>
		/// Resolves the element type and array flag for a Type, unwrapping accessor types both at
		/// the top level and in the generic argument. A type with no generic argument, or whose
		/// argument is neither a simple nor an extended supported type, comes back as a scalar of
		/// the type itself. If GetGenericArgumentType gives int for List&lt;int&gt;, the result is
		/// (int, true).
		/// </summary>
		internal static (Type type, bool collection) GetVariableType( Type type )
		{
			if ( type == null )
				return (null, false);

			if ( AccessorManager.IsAccessorType( type ) )
				type = AccessorManager.GetRealType( type );

			Type valueType = type.GetGenericArgumentType( );
			if ( valueType == null )
				return (type, false);

			if ( AccessorManager.IsAccessorType( valueType ) )
				valueType = AccessorManager.GetRealType( valueType );

			if ( valueType == null || !SupportedTypesEx.Contains( valueType ) && !SupportedTypes.Contains( valueType ) )
				return (type, false);

			return (valueType, true);
		}

		/// <summary>
		/// Создает объект переменной процесса
		/// </summary>
		protected internal static ProcessVariable Create( ServerConnection connection, string typeName, bool isArray )
		{
			// The name resolves through the shared cache; an unresolved name throws
			// InvalidOperationException with the name as its message.
			Type type = _types.GetOrAdd( typeName, ParseType ) ?? throw new InvalidOperationException( typeName );

			return Create( connection, type, isArray );
		}

		/// <summary>
		/// First tries Type.GetType without throwing, then retries with the assembly part removed.
		/// </summary>
		private static Type ParseType( string name )
		{
			Type type = Type.GetType( name, false );

			// Если тип не найден и имя содержит сборку System.Private.CoreLib, ищем тип по имени без сборки.
			if ( type == null && name.EndsWith( ", System.Private.CoreLib" ) )
				type = Type.GetType( name.Substring( 0, name.IndexOf( ',' ) ) );

			return type;
		}

		/// <summary>
		/// Создает объект переменной процесса
		/// </summary>
		protected internal static ProcessVariable Create( ServerConnection connection, Type type, bool isArray )
		{
			try
			{
				// Closes ProcessVariableArray<> or ProcessVariable<> over the type. Any failure,
				// including a null type or a constructor exception, is rethrown as
				// InvalidOperationException with the type name in Texts.VariableNameError, keeping
				// the inner exception.
				ProcessVariable variable = ( ProcessVariable )Activator.CreateInstance( ( isArray ? typeof( ProcessVariableArray<> ) : typeof( ProcessVariable<> ) ).MakeGenericType( type ) );
				variable.SetConnection( connection );
				return variable;
			}
			catch ( Exception exception )
			{
				throw new InvalidOperationException( string.Format( Texts.VariableNameError, type?.FullName ), exception );
			}
		}

		/// <summary>
		/// Forwards to the base implementation so Create can attach the connection.
		/// </summary>
		protected internal void SetConnection( ServerConnection connection )
		{
			base.SetConnection( connection );
		}

		/// <summary>
		/// Converts Value into what macros see: the table is picked by IsArray and keyed by Type,
		/// and a type with no entry returns Value unchanged.
		/// </summary>
		internal object GetProxyValue( EventContext context, Language lang )
		{
			if ( IsArray )
			{
				if ( _variableArrayProxy.TryGetValue( Type, out var converter ) )
					return converter( Value, context, lang );
			}
			else
			{
				if ( _variableProxy.TryGetValue( Type, out var converter ) )
					return converter( Value, context, lang );
			}

			return Value;
		}

		/// <summary>
		/// Reverse of GetProxyValue for a value coming back from a macro. When the type has no
		/// entry, a value that is itself an IProxyValue is still unwrapped, and anything else
		/// passes through.
		/// </summary>
		internal object GetRealValue( MacroContext context, object value )
		{
			if ( IsArray )
			{
				if ( _variableArrayRealValue.TryGetValue( Type, out var converter ) )
					return converter( value, context );
			}
			else
			{
				if ( _variableRealValue.TryGetValue( Type, out var converter ) )
					return converter( value, context );
			}

			if ( value is IProxyValue proxyValue )
				return proxyValue.GetRealValue( );

			return value;
		}

		/// <summary>
		/// Начало редактирования
		/// </summary>
		public void BeginChanges( )
		{
			// Editing cannot be nested; a second BeginChanges before End or Cancel throws.
			if ( IsEditing )
				throw new InvalidOperationException( );

			IsEditing = true;

			// The snapshot is what RestoreChangeableData and VerifyChanges compare against.
			CacheChangeableData( );
		}

		/// <summary>
		/// Overrides that keep more state should call the base method so that Name and Value are
		/// still captured.
		/// </summary>
		protected virtual void CacheChangeableData( )
		{
			_cachedName = Name;
			_cachedValue = Value;
		}

		protected virtual void RestoreChangeableData( )
		{
			// Restoring goes through the Name and Value setters, which can raise IsChanged;
			// CancelChanges puts the flag back afterwards.
			Name = _cachedName;
			Value = _cachedValue;
		}

		protected virtual bool VerifyChanges( )
		{
			// Compares the values with the object != operator, that is, by reference and not with
			// Equals.
			return _cachedName != Name || _cachedValue != Value;
		}

		/// <summary>
		/// Фиксирует, измененые данные
		/// </summary>
		public void EndChanges( )
		{
			if ( !IsEditing )
				throw new InvalidOperationException( );

			// Only raises the flag; finishing an edit without changes leaves an earlier IsChanged
			// as it was.
			if ( HaveChanges( ) )
				IsChanged = true;

			IsEditing = false;
		}

		/// <summary>
		/// Отменяет изменения
		/// </summary>
		public void CancelChanges( )
		{
			if ( !IsEditing )
				throw new InvalidOperationException( );

			// Keeps the flag from before restoring so that the setter calls in
			// RestoreChangeableData do not leave the variable marked as changed.
			bool isChanged = IsChanged;

			RestoreChangeableData( );
			SetChanged( isChanged );

			IsEditing = false;
		}

		/// <summary>
		/// Проверяет, были ли внесены изменения
		/// </summary>
		public bool HaveChanges( )
		{
			// Always false outside an edit, since the snapshot is only meaningful between
			// BeginChanges and the end of the edit.
			return IsEditing && VerifyChanges( );
		}

		/// <summary>
		/// Base returns null; subclasses supply the string form that WriteXml joins into
		/// AllowedValues.
		/// </summary>
		internal virtual string SerializeValue( object value )
		{
			return null;
		}

		/// <summary>
		/// Base returns null, so without an override ReadXml turns each stored allowed value into
		/// null.
		/// </summary>
		internal virtual object DeserializeValue( string stringValue )
		{
			return null;
		}
		#endregion
		#region Защищенные методы
		/// <summary>
		/// Normalises the text first: for string variables "\n" becomes Environment.NewLine, and
		/// for float, double and decimal commas become dots, so "1,5" is later parsed with the
		/// invariant culture as 1.5.
		/// </summary>
		protected T DeserializeValueInternal<T>( string stringValue )
		{
			if ( !string.IsNullOrEmpty( stringValue ) )
			{
				if ( typeof( string ).IsAssignableFrom( Type ) )
					stringValue = stringValue.Replace( "\n", Environment.NewLine );
				else if ( typeof( double ).IsAssignableFrom( Type ) || typeof( float ).IsAssignableFrom( Type ) || typeof( decimal ).IsAssignableFrom( Type ) )
					stringValue = stringValue.Replace( ',', '.' );
			}

			// Returns the normalised string when T is string, and also when T is object, in which
			// case no conversion is done.
			if ( stringValue is T value )
				return value;

			// The serialization converter for the type comes first; if there is none, the
			// converter comes from TypeDescriptor.
			if ( !SerializationConverters.TryGetValue( Type, out TypeConverter converter ) || converter == null )
				converter = TypeDescriptor.GetConverter( Type );

			if ( converter != null )
			{
				ProcessTypeDescriptorContext context = new ProcessTypeDescriptorContext( Connection );
				if ( converter.CanConvertFrom( context, typeof( string ) ) )
				{
					try
					{
						// A converter exception falls back to Convert.ChangeType, which can throw
						// in turn; if the converter cannot read strings, default(T) is returned.
						return ( T )converter.ConvertFrom( context, CultureInfo.InvariantCulture, stringValue );
					}
					catch
					{
						return ( T )Convert.ChangeType( stringValue, Type );
					}
				}
			}

			return default;
		}

		/// <summary>
		/// Writes the flag directly and bypasses the one-way IsChanged setter, so it can also clear
		/// it.
		/// </summary>
		internal void SetChanged( bool value )
		{
			_isChanged = value;
		}

		#endregion

		#region Переопределяемые члены
		/// <summary>
		/// True when the variable counts as unchanged against the variable of the original
		/// collection (ProcessVariableCollection.GetChanges leaves it out).
		/// </summary>
		internal abstract bool CompareValueForGetChanges( ProcessVariable variable );

		/// <summary>
		/// Casts the base collection; a collection of another type makes this throw
		/// InvalidCastException.
		/// </summary>
		protected virtual ProcessVariableCollection GetVariableCollection( )
		{
			return ( ProcessVariableCollection )base.Variables;
		}

		/// <summary>
		/// Null and DBNull give default with correct left true. Otherwise a value already of type T
		/// is taken as is; if not, the ValueConverters entry is used when it accepts the source
		/// type, else Convert.ChangeType, and any exception from these propagates. Example: for an
		/// int variable, "42" becomes 42 if the native wrapper accepts strings.
		/// </summary>
		protected T ConvertValue<T>( object value, out bool correct )
		{
			correct = true;

			if ( value == null || value is DBNull )
				return default;

			T realValue;

			if ( value is T valueT )
			{
				realValue = valueT;
			}
			else
			{
				ProcessTypeDescriptorContext context = new ProcessTypeDescriptorContext( Connection );

				if ( ValueConverters.TryGetValue( Type, out TypeConverter converter ) && converter != null && converter.CanConvertFrom( context, value.GetType( ) ) )
					realValue = ( T )converter.ConvertFrom( context, CultureInfo.InvariantCulture, value );
				else
					realValue = ( T )Convert.ChangeType( value, Type );
			}

			// Если привязан объект, то проверяем, что объект из того справочника
			if ( realValue is ReferenceObject ro && ReferenceGuid != Guid.Empty )
			{
				// Checks the object's reference through its parameter group; a mismatch returns
				// default with correct false, and no exception is thrown.
				if ( ro.Reference.ParameterGroup.ReferenceInfo.Guid != ReferenceGuid )
				{
					realValue = default;
					correct = false;
				}
			}

			return realValue;
		}
		#endregion

		#region IXmlSerializable
		/// <summary>
		/// Returns null, as IXmlSerializable expects of its implementers.
		/// </summary>
		XmlSchema IXmlSerializable.GetSchema( )
		{
			return null;
		}

		void IXmlSerializable.ReadXml( XmlReader reader )
		{
			// Writes base members directly so that loading does not raise IsChanged; missing
			// attributes give null.
			base.Name = reader.GetAttribute( "Name" );
			base.Comment = reader.GetAttribute( "Comment" );

			// Reference is read only for ReferenceObject and HierarchyLink variables, the same
			// cases in which WriteXml writes it; text that does not parse leaves the current Guid
			// in place.
			if ( Type == Types.ReferenceObject || Type == Types.HierarchyLink )
			{
				if ( reader.GetAttribute( "Reference" ) is string reference && Guid.TryParse( reference, out Guid referenceGuid ) )
					_referenceGuid = referenceGuid;
			}

			// A missing attribute gives None, matching WriteXml, which leaves the attribute out
			// for None.
			_allowedValuesSource = reader.GetEnumAttribute( "AllowedValuesSource", AllowedValuesSourceType.None );
			_allowedValuesFormula = reader.GetAttribute( "AllowedValuesFormula" );

			// Splits on ';' and passes each part through DeserializeValue; for example "a;b" gives
			// two items. A missing or empty attribute leaves the list unchanged.
			var allowedValues = reader.GetAttribute( "AllowedValues" );
			if ( !string.IsNullOrEmpty( allowedValues ) )
				_allowedValues = allowedValues.Split( new[] { ';' } ).SkipNulls( ).Select( DeserializeValue ).ToList( );

			// The shared attributes are set before the reader moves on.
			ReadXml( reader );
		}

		void IXmlSerializable.WriteXml( XmlWriter writer )
		{
			// Optional attributes are written only when they differ from the defaults ReadXml
			// uses, so a variable read back gets the same values.
			writer.WriteAttributeString( "Name", Name );

			if ( !string.IsNullOrWhiteSpace( Comment ) )
				writer.WriteAttributeString( "Comment", Comment );

			if ( Type == Types.ReferenceObject || Type == Types.HierarchyLink )
			{
				if ( ReferenceGuid != Guid.Empty )
					writer.WriteAttributeString( "Reference", ReferenceGuid.ToString( ) );
			}

			if ( AllowedValuesSource != AllowedValuesSourceType.None )
				writer.WriteAttributeString( "AllowedValuesSource", AllowedValuesSource.ToString( ) );

			if ( !string.IsNullOrEmpty( AllowedValuesFormula ) )
				writer.WriteAttributeString( "AllowedValuesFormula", AllowedValuesFormula.ReplaceXmlEscapeSymbols( ) );

			if ( !AllowedValues.IsNullOrEmpty( ) )
			{
				// Items pass through SerializeValue and are joined with ';', the separator ReadXml
				// splits on; for example [1, 2] becomes "1;2" if SerializeValue gives "1" and "2".
				string allowedValues = string.Join( ";", AllowedValues.Select( SerializeValue ) );
				writer.WriteAttributeString( "AllowedValues", allowedValues.ReplaceXmlEscapeSymbols( ) );
			}

			// Shared attributes are written first, then the writer is handed on.
			WriteXml( writer );
		}
		#endregion
	}
}
