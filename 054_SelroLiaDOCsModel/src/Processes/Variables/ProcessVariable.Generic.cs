/*
 * Holds one typed process variable whose value can stay as raw XML text until first read, plus
 * static helpers and a named variables template. ProcessVariable<T> loads text in ReadXml,
 * converts it lazily in DeserializeValue when the value is read, and in SetValue flags itself and
 * its owning collection as changed. VariableHelper creates variables, maps variable kinds to CLR
 * types and resolves plain or "[Procedure].[Name]" names against related collections. It also
 * adds, updates, removes and merges variables. VariablesTemplate wraps a ProcessVariableCollection
 * with a Name and reads or writes it in either of two XML layouts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Activities;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Configuration.Dialogs.Layout;
using SelroLia.DOCs.Model.Configuration.Privilege;
using SelroLia.DOCs.Model.Configuration.Security;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.MathScript.TypeSystem;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.Objects;
using SelroLia.DOCs.Model.Processes.Automation;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Initiators;
using SelroLia.DOCs.Model.Processes.Events.Initiators.BaseImplementation;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Raml;
using SelroLia.DOCs.Model.Processes.Raml.ObjectModel;
using SelroLia.DOCs.Model.Processes.Timers;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Processes.Variables
{
	/// <summary>
	/// Представляет собой стандартную переменную процесса.
	/// </summary>
	/// <typeparam name="T">Тип переменной процесса.</typeparam>
	public class ProcessVariable<T> : ProcessVariable
	{
		/// <summary>
		/// Holds the converted value; it is current only while _serializedValue is null.
		/// </summary>
		private T _value;
		/// <summary>
		/// Set true by SetDefaultValue, taken from the "Null" attribute on load, and recomputed
		/// with TypesHelper.IsDefaultValue after every set or successful deserialization.
		/// </summary>
		private bool _isNull;
		/// <summary>
		/// A non-null tuple marks text still waiting for conversion to T, even if its string is
		/// null; a null tuple means _value is current.
		/// </summary>
		private Tuple<string> _serializedValue;

		#region Constructors

		/// <summary>
		/// Создание новой стандартной переменной процесса. Не зарегистрирована в системе и не принадлежит какой либо коллекции.
		/// </summary>
		public ProcessVariable()
		{
			// Rejects T before any state exists, so a variable of a type in neither supported set
			// can never be constructed.
			if (!SupportedTypesEx.Contains( this.Type ) && !SupportedTypes.Contains( this.Type ))
				throw new NotSupportedException( String.Format( SelroLia.DOCs.Resources.Strings.Messages.TypeNotSupportedException, Type.FullName ) );

			// A new variable starts null: default(T), _isNull true, no pending text.
			this.SetDefaultValue();
		}

		/// <summary>
		/// Создание копии стандартной переменной процесса. Не зарегистрирована в системе и не принадлежит какой либо коллекции.
		/// </summary>
		/// <param name="source">Копируемая переменная.</param>
		public ProcessVariable( ProcessVariable<T> source )
			: base( source )
		{
			// Pending text is carried over as well, so the copy can still convert it on its own
			// first read.
			_value			   = source._value;
			_isNull			   = source._isNull;
			_serializedValue   = source._serializedValue;
		}

		#endregion // Constructors

		#region ProcessVariable Members

		/// <summary>
		/// Тип значения переменной.
		/// </summary>
		public override Type Type
		{
			get { return typeof( T ); }
		}

		/// \copydoc Variable::IsNull
		public override bool IsNull
		{
			get { return this._isNull; }
		}

		/// <summary>
		/// Значение переменной процесса.
		/// </summary>
		public T Value
		{
			get
			{
				// Unlike GetValue, this getter does not check _isNull first, so pending text is
				// converted even on a variable loaded with Null="True".
				if (this._serializedValue != null)
				{
					this.DeserializeValue();
				}

				return _value;
			}
			set { base.Value = value; }
		}

		/// \copydoc Variable::SetDefaultValue()
		public override void SetDefaultValue()
		{
			this._value = default(T);
			this._isNull = true;
			this._serializedValue = null;
		}

		/// \copydoc ProcessVariable::GetValue()
		protected override object GetValue()
		{
			// A null variable reports default(T) without converting pending text, so its stored
			// content is not parsed here.
			if (this._isNull)
			{
				return default(T);
			}

			if (this._serializedValue != null)
			{
				this.DeserializeValue();
			}

			return this._value;
		}

		/// \copydoc ProcessVariable::SetValue( object value )
		protected override void SetValue(object value)
		{
			// The current value is compared with the converted new one; if they are equal, the
			// method returns early and leaves IsChanged and the collection flag untouched. Setting
			// 5 on an int variable that already holds 5 marks nothing.
			var oldValue = (T)GetValue();
			T newValue;
			newValue = this.ConvertValue<T>( value, out _ );
			if (Object.Equals(oldValue, newValue))
			{
				return;
			}

			// The variable and its owning collection, when it has one, are both flagged, so change
			// tracking sees the edit at either level.
			this.IsChanged = true;
			var variableCollection = this.Variables;
			if (variableCollection != null)
				variableCollection.IsChangedValues = true;
			// Pending text is dropped before storing; otherwise the next read would deserialize it
			// and overwrite newValue.
			this._serializedValue = null;
			this._value = newValue;
			this._isNull = TypesHelper.IsDefaultValue(newValue);
		}

		#endregion // ProcessVariable Members

		#region IXmlSerializable Members

		/// <summary>
		/// Читает внутреннее состояние объекта из его Xml представления.
		/// </summary>
		/// <param name="reader">Используемый при чтении XmlReader.</param>
		protected sealed override void ReadXml(XmlReader reader)
		{
			// Resetting first keeps any earlier value or pending text from surviving a reload.
			this.SetDefaultValue();

			// true.ToString() is "True", the same text WriteXml writes for a null variable.
			this._isNull = reader.GetAttribute("Null") == true.ToString();

			// IsEmptyElement has to be read before ReadStartElement, because after that call the
			// reader has moved past the element.
			bool isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();

			// An empty element has no end tag to consume, so the method leaves with default state
			// and only the attribute's null flag.
			if (isEmpty)
			{
				return;
			}

			try
			{
				// Only raw text is kept here; conversion to T waits for the first read. If reading
				// the content throws, the exception is swallowed and nothing is pending.
				this._serializedValue = new Tuple<string>(reader.ReadContentAsString());
			}
			catch
			{
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Десериализует сохранённое значение без нормализации.
		/// </summary>
		private void DeserializeValue()
		{
			// A local copy of the tuple; null means there is nothing to convert.
			var tmp = this._serializedValue;
			if (tmp == null)
			{
				return;
			}

			try
			{
				// On success the value, the null flag and the pending text change together. On
				// failure the exception is swallowed and the text stays pending, so every later
				// read tries the conversion again.
				this._value = (T)this.DeserializeValue(tmp.Item1);
				this._isNull = TypesHelper.IsDefaultValue(this._value);
				this._serializedValue = null;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Записывает внутреннее состояние объекта в XML представление.
		/// </summary>
		/// <param name="writer">USed for serialization.</param>
		protected sealed override void WriteXml(XmlWriter writer)
		{
			// Pending text is written back unchanged, without a round trip through T. A null
			// _value writes Null="True". Any other value that differs from default(T) is
			// serialized; a default value such as 0 for int writes nothing and reads back as an
			// empty element.
			if (this._serializedValue != null)
			{
				if (this._serializedValue.Item1 != null)
				{
					writer.WriteValue(this._serializedValue.Item1);
				}
			}
			else if (this._value == null)
			{
				writer.WriteAttributeString("Null", true.ToString());
			}
			else if (!Object.Equals(this._value, default(T)))
			{
				var context = new ProcessTypeDescriptorContext(Connection);
				writer.WriteValue(this.SerializeValue(context, this._value));
			}
		}

		#endregion // IXmlSerializable Members

		#region Serialization & converting values

		/// <summary>
		/// Преобразует переданное значение в строку для сериализации.
		/// </summary>
		internal virtual string SerializeValue(ITypeDescriptorContext context, T value)
		{
			TypeConverter converter;

			// A converter registered for this type in ProcessVariable.SerializationConverters
			// takes precedence; a missing or null entry falls back to TypeDescriptor.GetConverter.
			if (!ProcessVariable.SerializationConverters.TryGetValue(this.Type, out converter) || converter == null)
			{
				converter = TypeDescriptor.GetConverter(this.Type);
			}

			// Invariant culture keeps the text independent of the thread culture; for example, a
			// double 1.5 is written as "1.5".
			if (converter != null && converter.CanConvertTo(context, typeof(String)))
			{
				return converter.ConvertToString(context, CultureInfo.InvariantCulture, value);
			}

			// This fallback, used when no converter can produce a string, goes through
			// Convert.ChangeType without an explicit culture; a value that is neither convertible
			// nor IConvertible gives null.
			if (value is IConvertible)
			{
				return (String)Convert.ChangeType(value, typeof(String));
			}

			return null;
		}

		/// <summary>
		/// Преобразует переданное значение в строку для сериализации.
		/// </summary>
		internal sealed override string SerializeValue(object value)
		{
			// A string is returned unchanged whatever T is, so text that is already serialized is
			// not converted again.
			var stringValue = value as String;
			if (stringValue != null)
			{
				return stringValue;
			}

			var context = new ProcessTypeDescriptorContext(Connection);

			// A value of type T goes straight through. Another IConvertible is first changed to T,
			// so int 3 on a double variable is serialized as 3.0; Convert.ChangeType throws if
			// that fails. Anything else, including null, serializes default(T).
			if (value is T)
			{
				var convVal = (T)value;

				return this.SerializeValue(context, convVal);
			}
			else if (value is IConvertible)
			{
				return this.SerializeValue(context, (T)Convert.ChangeType(value, typeof(T)));
			}

			return this.SerializeValue(context, default(T));
		}

		/// <summary>
		/// Преобразует строковое представление переменной в значение.
		/// </summary>
		internal sealed override object DeserializeValue(string stringValue)
		{
			// Hands parsing to DeserializeValueInternal with T as the target; the private
			// DeserializeValue() above casts this result to T.
			return this.DeserializeValueInternal<T>(stringValue);
		}

		/// <summary>
		/// Преобразует значение в значение требуемого типа.
		/// </summary>
		public sealed override object ConvertFrom(object value)
		{
			// Each conversion helper builds a new ProcessTypeDescriptorContext on this variable's
			// Connection and passes T as the variable type to BaseVariablesHelper.
			return BaseVariablesHelper.ConvertFrom(new ProcessTypeDescriptorContext(Connection), Type, value);
		}

		public override object ConvertTo(object value, Type destinationType)
		{
			return BaseVariablesHelper.ConvertTo(new ProcessTypeDescriptorContext(Connection), Type, destinationType, value);
		}

		/// <summary>
		/// Определяет, можно ли из переданного типа получить значение текущего типа.
		/// </summary>
		public sealed override bool CanConvertFrom(Type sourceType)
		{
			return BaseVariablesHelper.CanConvertFrom(new ProcessTypeDescriptorContext(Connection), Type, sourceType);
		}

		/// <summary>
		/// Определяет, можно ли текущий тип привести к переданному.
		/// </summary>
		public sealed override bool CanConvertTo(Type destinationType)
		{
			return BaseVariablesHelper.CanConvertTo(new ProcessTypeDescriptorContext(Connection), Type, destinationType);
		}

		#endregion // Serialization & converting values

		#region IVariable Members

		/// <summary>
		/// Создаёт копию переменной.
		/// </summary>
		public sealed override Variable Clone()
		{
			// The copy constructor keeps pending text unconverted in the clone.
			return new ProcessVariable<T>( this );
		}

		/// <summary>
		/// Returns false whenever this variable is changed. Past that check IsChanged is false, so
		/// for another ProcessVariable&lt;T&gt; the condition holds and the pair counts as equal
		/// without comparing values.
		/// </summary>
		internal override sealed bool CompareValueForGetChanges( ProcessVariable variable )
		{
			if (this.IsChanged)
			{
				return false;
			}

			ProcessVariable<T> processVariable = variable as ProcessVariable<T>;
			if (processVariable != null && (this._serializedValue != null || !this.IsChanged) && (processVariable._serializedValue != null || !this.IsChanged))
			{
				return true;
			}

			// Other variable kinds are compared by value: a T value uses
			// EqualityComparer<T>.Default, both null counts as equal, and any other pair is
			// unequal. Reading this.Value here converts pending text.
			var value = variable.Value;

			if (value is T)
			{
				return EqualityComparer<T>.Default.Equals(this.Value, (T)value);
			}
			else if (value == null && this.Value == null)
			{
				return true;
			}

			return false;
		}
		#endregion // IVariable Members

		public override IList<ComparisonOperator> GetComparisonOperators()
		{
			// Operators are looked up in this order: the ParameterType's own list, then the static
			// per-type table, then the standard set. The last two are copied into new lists, so
			// callers can change the result without touching the shared static arrays.
			ParameterType parameterType = ParameterType.GetType(this.Type);
			if (parameterType != null)
			{
				return parameterType.GetComparisonOperators();
			}

			// все сравнения не реализованные стандартными типами T попытаем найти в static ProcessVariable.
			ComparisonOperator[] comparisons;
			if (ProcessVariable._comparisonOperations.TryGetValue(this.Type, out comparisons))
			{
				List<ComparisonOperator> result = new List<ComparisonOperator>(comparisons.Length);
				result.AddRange(comparisons);
				return result;
			}

			// в случае не найденного сравнения. вернем только стандартные
			comparisons = ProcessVariable._standardComparisonOperations;
			List<ComparisonOperator> standardComparisons = new List<ComparisonOperator>(comparisons.Length);
			standardComparisons.AddRange(comparisons);

			return standardComparisons;
		}

	}

	public static partial class VariableHelper
	{
		/// <summary>
		/// Connection, name and type are checked first. A null value is replaced by
		/// TypesHelper.GetDOCsDefaultValue(type), and referenceGuid defaults to Guid.Empty.
		/// </summary>
		public static ProcessVariable Create(ServerConnection connection, String name, Type type, Boolean isArray, Guid referenceGuid = new Guid(), Object value = null)
		{
			if (connection == null)
				throw new ArgumentNullException("connection");
			if (String.IsNullOrWhiteSpace(name))
				throw new ArgumentNullException("name");
			if (type == null)
				throw new ArgumentNullException("type");

			var result = ProcessVariable.Create(connection, type, isArray);

			result.Name			 = name;
			result.Value		 = value == null ? TypesHelper.GetDOCsDefaultValue(type) : value;
			result.ReferenceGuid = referenceGuid;

			return result;
		}

		/// <summary>
		/// Duration maps to DateTimeParameterOffset, Reference to ReferenceInfo and Class to
		/// ClassObject; any enum value without a case throws NotSupportedException.
		/// </summary>
		public static Type GetVariableType(ProcessVariableType type)
		{
			switch (type)
			{
				case ProcessVariableType.String:
					return ProcessVariable.Types.String;
				case ProcessVariableType.Integer:
					return ProcessVariable.Types.Int;
				case ProcessVariableType.Long:
					return ProcessVariable.Types.Int64;
				case ProcessVariableType.DateTime:
					return ProcessVariable.Types.DateTime;
				case ProcessVariableType.Float:
					return ProcessVariable.Types.Float;
				case ProcessVariableType.Double:
					return ProcessVariable.Types.Double;
				case ProcessVariableType.Decimal:
					return ProcessVariable.Types.Decimal;
				case ProcessVariableType.Boolean:
					return ProcessVariable.Types.Boolean;
				case ProcessVariableType.Guid:
					return ProcessVariable.Types.Guid;
				case ProcessVariableType.ReferenceObject:
					return ProcessVariable.Types.ReferenceObject;
				case ProcessVariableType.HierarchyLink:
					return ProcessVariable.Types.HierarchyLink;
				case ProcessVariableType.Duration:
					return ProcessVariable.Types.DateTimeParameterOffset;
				case ProcessVariableType.Reference:
					return ProcessVariable.Types.ReferenceInfo;
				case ProcessVariableType.Class:
					return ProcessVariable.Types.ClassObject;
				case ProcessVariableType.Stage:
					return ProcessVariable.Types.Stage;
				case ProcessVariableType.SignatureType:
					return ProcessVariable.Types.SignatureType;
				case ProcessVariableType.AccessGroup:
					return ProcessVariable.Types.AccessGroup;
				case ProcessVariableType.ParameterPath:
					return ProcessVariable.Types.ParameterPath;
				case ProcessVariableType.LinkPath:
					return ProcessVariable.Types.LinkPath;
				case ProcessVariableType.DynamicType:
					return ProcessVariable.Types.DynamicType;
				case ProcessVariableType.Filter:
					return ProcessVariable.Types.Filter;
				default:
					throw new NotSupportedException( type.EnumToString());
			}
		}

		/// <summary>
		/// Обновляет переменные соответвующими значениями из переданной коллекции.
		/// </summary>
		/// <param name="variables">Переменные для обноляения.</param>
		/// <param name="changes">Изменения для внесения в переменные.</param>
		/// <exception cref="ArgumentNullException">В качестве <paramref name="variables"/> или <paramref name="changes"/> передано значение <see langword="null"/>.</exception>
		public static void ForceUpdate( ProcessVariableCollection variables, ProcessVariableCollection changes )
		{
			if (variables == null)
				throw new ArgumentNullException("variables");
			if (changes == null)
				throw new ArgumentNullException("changes");

			// When changes has no related collections and variables has a Context, the target
			// becomes the first related collection of variables; changes then takes that
			// collection's Context before Update.
			if (changes.RelatedCollectionsCount == 0)
			{
				if (variables.Context != null)
					variables = variables.GetRelatedCollections().First().Value;

				changes.Context = variables.Context;
			}

			variables.Update( changes );
		}

		internal static ProcessVariable FindVariable(EventContextData contextData, ProcessVariableCollection variables, String name)
		{
			if (contextData == null)
				throw new ArgumentNullException("contextData");
			if (variables == null)
				throw new ArgumentNullException("variables");
			if (String.IsNullOrWhiteSpace(name))
				return null;

			// Accepts "Var" or "[Procedure].[Var]". Splitting on "].[" turns the latter into
			// "[Procedure" and "Var]", and three or more parts give null.
			var splitted = name.Split(_variableNameSeparator, StringSplitOptions.None);
			if (splitted.Length < 2)
			{
				// With related collections, a plain name is looked up in the starting procedure's
				// collection for a BaseStartingBusinessProcessContextData, or else in the current
				// process's collection; if there is no process, the result is null.
				if (variables.RelatedCollectionsCount > 0)
				{
					variables = contextData is BaseStartingBusinessProcessContextData
						? variables.GetRelatedCollection(contextData.Procedure)
						: (contextData?.Process == null ? null : variables.GetRelatedCollection(contextData.Process));
				}
			}
			else if (splitted.Length > 2)
			{
				return null;
			}
			else
			{
				var procedureName = splitted[0];
				name = splitted[1];
				var states = contextData.Procedure?.ProcedureStatesReference;
				// The first part must start with '[', the second must end with ']', and the
				// procedure must have states. "[Approval].[Total]" becomes procedure "Approval"
				// and name "Total".
				if (procedureName.Length == 0 || procedureName[0] != '[' || name.Length == 0 || name[name.Length - 1] != ']' || states == null)
				{
					return null;
				}

				procedureName = procedureName.Substring(1);
				name = name.Substring(0, name.Length - 1);

				// The parent-process keyword switches to the parent process's main related
				// collection; if any link on the way is missing, the collection and therefore the
				// result are null.
				if (procedureName == Processes.Resources.Strings.Texts.ParentProcess)
				{
					// ReSharper disable once PossibleNullReferenceException
					variables = contextData.Process?.StorageParentActiveAction?.StorageProcess?.Variables.GetMainRelatedCollection();
				}
				else if (variables.RelatedCollectionsCount > 0)
				{
					// A procedure part that parses as a Guid finds the state by id; otherwise the
					// state is found by its Name field. Either way it must be a
					// ProcessInitiationObject. Without related collections, the stripped name is
					// looked up in variables itself.
					var initiation =
						((Guid.TryParse( procedureName, out var guid )
							? states.Find( guid )
							: states.FindOne( states.ParameterGroup[StateObject.Fields.Name], procedureName )) as ProcessInitiationObject);

					if (initiation == null)
					{
						return null;
					}

					variables = variables.GetRelatedCollection(initiation);
				}
			}
			// The null-conditional call covers every branch above that left no collection.
			return variables?.Find( name );
		}

		internal static ProcessVariable FindVariable(ProcessVariableCollection variables, String name)
		{
			if (variables == null)
				throw new ArgumentNullException("variables");
			if (String.IsNullOrWhiteSpace(name))
				return null;

			return variables.Find( name );
		}

		internal static void AddVariable(ProcessVariableCollection variables, MacroContext context, String name, Type type, Object value)
		{
			// Empty names, names the collection refuses or VerifyVariableName rejects, and a null
			// type are all ignored without an error.
			if (String.IsNullOrEmpty(name) || !variables.CanAdd(name) || !VariableSettingsRule.VerifyVariableName(name))
			{
				return;
			}

			if (type == null)
			{
				return;
			}

			// Splits the CLR type into an element type (Item1) and an array flag (Item2) for
			// ProcessVariable.Create.
			var variableTypeAndIsArray = ProcessVariable.GetVariableType(type);

			var variable = ProcessVariable.Create(variables.Connection, variableTypeAndIsArray.Item1, variableTypeAndIsArray.Item2);
			variable.Name = name;
			// The value is resolved against the macro context before the variable joins the
			// collection.
			variable.Value = variable.GetRealValue(context, value);

			variables.Add(variable);
		}

		internal static void UpdateOrAddVariable(ProcessVariableCollection variables, MacroContext context, String name, Object value)
		{
			var variable = FindVariable(variables, name);
			if (variable == null)
			{
				// The type is inferred from the unwrapped value; for a null value it is null, and
				// AddVariable then adds nothing.
				var type = GetTypeByValue(AccessorManager.GetRealValue(value));

				AddVariable(variables, context, name, type, value);
			}
			else
			{
				variable.Value = variable.GetRealValue(context, value);
			}
		}

		private static Type GetTypeByValue(Object value)
		{
			// Checks run in order: single objects, then typed sequences, then untyped sequences
			// judged by whether any element is of each kind, and finally the runtime type. A
			// string has none of these elements and so resolves to its own type.
			if (value is ReferenceObject)
			{
				return ProcessVariable.Types.ReferenceObject;
			}
			else if (value is ComplexHierarchyLink)
			{
				return ProcessVariable.Types.HierarchyLink;
			}
			else if (value is ClassObject)
			{
				return ProcessVariable.Types.ClassObject;
			}
			else if (value is IEnumerable<ReferenceObject>)
			{
				return ProcessVariable.Types.ReferenceObject.MakeArrayType();
			}
			else if (value is IEnumerable<ComplexHierarchyLink>)
			{
				return ProcessVariable.Types.HierarchyLink.MakeArrayType();
			}
			else if (value is IEnumerable<ClassObject>)
			{
				return ProcessVariable.Types.ClassObject.MakeArrayType();
			}
			else if (value is IEnumerable enumerableValue)
			{
				if (enumerableValue.OfType<ReferenceObject>().Any())
				{
					return ProcessVariable.Types.ReferenceObject.MakeArrayType();
				}
				else if (enumerableValue.OfType<ComplexHierarchyLink>().Any())
				{
					return ProcessVariable.Types.HierarchyLink.MakeArrayType();
				}
				else if (enumerableValue.OfType<ClassObject>().Any())
				{
					return ProcessVariable.Types.ClassObject.MakeArrayType();
				}
			}

			return value?.GetType();
		}

		internal static void UpdateOrAddVariables(ProcessVariableCollection variables, MacroContext context, Dictionary<String, Object> addVariables)
		{
			// A null or empty dictionary does nothing; otherwise each entry is updated or added in
			// enumeration order.
			if (addVariables.IsNullOrEmpty())
			{
				return;
			}

			foreach (var addVariable in addVariables)
			{
				UpdateOrAddVariable(variables, context, addVariable.Key, addVariable.Value);
			}
		}

		internal static void RemoveVariable(ProcessVariableCollection variables, String name)
		{
			// FindVariable throws ArgumentNullException for a null collection and returns null for
			// a blank name.
			var variable = FindVariable(variables, name);

			variables?.Remove(variable);
		}

		internal static void MergeChangeable(ProcessVariableCollection variables, ProcessVariableCollection newVariables)
		{
			// A name missing from variables is added as a clone, so the two collections never
			// share an instance. An existing variable keeps its own object and only takes the new
			// value.
			foreach (var newVariable in newVariables)
			{
				var oldVariable = variables.Find(newVariable.Name);
				if (oldVariable == null)
				{
					variables.Add(newVariable.Clone());
				}
				else
				{
					oldVariable.Value = newVariable.Value;
				}
			}
		}

		public static IEnumerable<ProcessVariable> GetDialogVariables(ProcessVariableCollection variables, ProcedureReferenceObject ownerProcedure, BusinessProcessContextData contextData)
		{
			// A null contextData passes a null target context on to GetDependedVariables.
			var ownerProcedureContext = contextData?.UserVariables.GetTargetContext();
			return variables.GetDependedVariables(ownerProcedure, ownerProcedureContext);
		}

		/// <summary>
		/// With StringSplitOptions.None an empty side stays an empty string, which the bracket
		/// checks then reject.
		/// </summary>
		private static readonly String[] _variableNameSeparator = { @"].[" };
	}

	/// <summary>
	/// Представляет шаблон переменных для подставления в дочерний процесс. Описывает переменные, значения которых необходимо обновить в родительском процессе.
	/// </summary>
	[Serializable]
	public class VariablesTemplate : Object, IXmlSerializable
	{
		#region constant's

		/// <summary>
		/// The element name of the newer XML layout; the older-layout reader also accepts it as an
		/// optional wrapper.
		/// </summary>
		internal const String VariablesTemplateString = "VariablesTemplate";
		private const String _nameString = "Name";
		private const String _variablesString = "Variables";

		#endregion // constant's

		#region private members's

		/// <summary>
		/// Created on demand by the Variables getter. Clone and the new-layout writer use the field
		/// directly, so a template that was never touched writes no variables.
		/// </summary>
		private ProcessVariableCollection _variables;

		#endregion // private members's

		#region Constructors

		/// <summary>
		/// Создаёт новый шаблон переменных.
		/// </summary>
		public VariablesTemplate()
		{
		}

		/// <summary>
		/// Создаёт новый шаблон переменных.
		/// </summary>
		/// <param name="connection">Соединение с сервером, для которого создается коллекция переменных.</param>
		public VariablesTemplate( ServerConnection connection )
		{
			// The parameterless constructor leaves Connection null; ReadXml then falls back to the
			// reader's connection.
			this.Connection = connection ?? throw new ArgumentNullException("connection");
		}

		#endregion // Constructors

		#region VariablesTemplate Members

		/// <summary>
		/// Соединение с сервером, для которого создано это описание.
		/// </summary>
		[XmlIgnore]
		public ServerConnection Connection { get; internal set; }

		/// <summary>
		/// Название шаблона переменных.
		/// </summary>
		public String Name { get; set; }

		/// <summary>
		/// Коллекция переменных, которые необходимо обновить в родительском процессе.
		/// </summary>
		public ProcessVariableCollection Variables { get { return _variables ?? (_variables = new ProcessVariableCollection(this.Connection)); } set { _variables = value; } }

		#endregion // VariablesTemplate Members

		#region ICloneable Memebers

		/// <summary>
		/// Создаёт копию объекта.
		/// </summary>
		/// <returns>Возвращает созданную копию объекта.</returns>
		public VariablesTemplate Clone()
		{
			// A template with no collection gets none in the copy.
			return new VariablesTemplate(this.Connection)
			{
				Name = this.Name,
				_variables = _variables?.Clone(false)
			};
		}

		#endregion

		#region Object Methods

		public override String ToString()
		{
			return Name;
		}

		#endregion // Object Methods

		#region IXmlSerializable Members

		System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.WriteXml( XmlWriter writer )
		{
			// The new layout writes a VariablesTemplate element with a Name attribute and the
			// variables nested inside. The old layout writes a Name element and a Variables
			// wrapper, and reading the property creates an empty collection when needed.
			if (DataAdapterXmlHelper.IsNewSchema(writer))
			{
				writer.WriteStartElement(VariablesTemplateString);
				writer.WriteAttributeString(_nameString, Name);
				_variables?.WriteXml(writer);
				writer.WriteEndElement(); // VariablesTemplateString
			}
            else
            {
                writer.WriteElementString( _nameString, this.Name );

				writer.WriteStartElement( _variablesString );
				{
					this.Variables.WriteXml( writer );
				}
				writer.WriteEndElement(); // _variablesString
			}
		}

		void IXmlSerializable.ReadXml( XmlReader reader )
		{
			// Any earlier collection is always replaced by a new one on the template's connection
			// or, failing that, the reader's.
			var connection = Connection ?? reader.GetConnection();
			_variables = new ProcessVariableCollection(connection);

			if (DataAdapterXmlHelper.IsNewSchema(reader))
			{
				Name = reader.GetAttribute(_nameString);

				_variables.ReadXml(reader);
			}
			else
			{
				// The old-layout path also accepts a VariablesTemplate wrapper and consumes its
				// start and end tags; the Name element is optional.
				var isNewSchema = false;
				if (reader.Name == VariablesTemplateString)
				{
					reader.ReadStartElement(VariablesTemplateString);
					isNewSchema = true;
				}

				if (reader.Name == _nameString)
				{
					this.Name = reader.ReadElementString(_nameString);
				}

				_variables.ReadXml(reader);

				if (isNewSchema)
				{
					reader.ReadEndElement(); // VariablesTemplateString
				}
			}
		}

		#endregion // IXmlSerializable Members
	}
}
