/*
 * Assigns a process variable the result of an expression given as code text. The code string is
 * the state that is persisted, cached for edits and compared. An ExpressionExecuteData bound to
 * this handler is created on first use and discarded whenever the code changes, and both Validate
 * and CalculateVariableValue go through it. Code reads and writes first apply any pending XML
 * data: ReadXmlCore parses it into _data, and OnDeserialize copies it into the variable, the child
 * flag and the code. Derived handlers replace the code source by overriding GetExpressionCode and
 * SetExpressionCode.
 */
using System.Xml;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Serialization;
using SelroLia.DOCs.Model.Processes.Macros.Expressions;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	public class ProcessEventExpressionVariableHandler : ProcessEventVariableHandler
	{
		private string _expressionCode;
		/// <summary>
		/// Built lazily by the Expression property. SetExpressionCode sets it to null so that new
		/// code is never run through a stale instance.
		/// </summary>
		private ExpressionExecuteData _expression;
		private string _cachedExpressionCode;

		/// <summary>
		/// True only while the public constructor body runs. SetExpressionCode skips raising
		/// IsChanged while it is set.
		/// </summary>
		private readonly bool _isInitializing;
		private VariableExpressionHandlerData _data;

		public ProcessEventExpressionVariableHandler(ServerConnection connection, ProcessEvent processEvent, ProcessVariable variable, string expressionCode)
			: base(connection, processEvent, variable)
		{
			_isInitializing = true;

			try
			{
				_expressionCode = expressionCode;
			}
			finally
			{
				_isInitializing = false;
			}
		}

		internal ProcessEventExpressionVariableHandler(ServerConnection connection, ProcessEvent processEvent) : base(connection, processEvent)
		{
		}

		/// <summary>
		/// Copies all state field by field, including pending _data, so the copy can still
		/// deserialize it.
		/// </summary>
		protected ProcessEventExpressionVariableHandler(ProcessEventExpressionVariableHandler source) : base(source)
		{
			_expressionCode = source._expressionCode;
			_expression = source._expression;
			_cachedExpressionCode = source._cachedExpressionCode;

			_isInitializing = source._isInitializing;

			_data = source._data;
		}

		public string ExpressionCode
		{
			// A null code reads as an empty string. Because the cache also stores this value, a
			// null code cached as "" counts as unchanged.
			get => GetExpressionCode() ?? string.Empty;
			set => SetExpressionCode(value);
		}

		internal virtual PropertyValueMode ExpressionVariablesMode => PropertyValueMode.Default;

		private ExpressionExecuteData Expression
		{
			// Created on the first Validate or calculation and reused until SetExpressionCode
			// clears it.
			get => _expression ?? (_expression = new ExpressionExecuteData(this));
		}

		protected override void CacheChangeableData()
		{
			_cachedExpressionCode = ExpressionCode;
		}

		protected override void RestoreChangeableData()
		{
			ExpressionCode = _cachedExpressionCode;
		}

		protected override bool VerifyChanges()
		{
			// Compares the strings by value. For example, a cached "a+b" and a current "a+b"
			// report no change, even if the code was reassigned in between.
			return _cachedExpressionCode != ExpressionCode;
		}

		internal override ProcessEventHandler Copy()
		{
			return new ProcessEventExpressionVariableHandler(this);
		}

		protected internal override MacroValidationResults Validate(EventContext context)
		{
			return Expression.Validate(context);
		}

		protected override object CalculateVariableValue(EventContext context)
		{
			return Expression.Calculate(context);
		}

		public override string ToString()
		{
			// Shows the left side, then the ExpressionText resource wrapped in braces, not the
			// code itself. The tripled braces produce one literal brace on each side.
			return $@"{GetVariableLeftSideString()} = " + $@"{{{Texts.ExpressionText}}}";
		}

		protected virtual string GetExpressionCode()
		{
			if (NeedDeserialization)
			{
				Deserialize();
			}

			return _expressionCode;
		}

		protected virtual void SetExpressionCode(string expressionCode)
		{
			if (NeedDeserialization)
			{
				Deserialize();
			}

			// Equal code exits early, leaving the built expression and IsChanged untouched.
			if (_expressionCode == expressionCode)
			{
				return;
			}

			_expressionCode = expressionCode;
			_expression = null;

			if (!IsEditing && !_isInitializing)
			{
				IsChanged = true;
			}
		}

		private VariableExpressionHandlerData CreateData()
		{
			VariableExpressionHandlerData data = new VariableExpressionHandlerData(Variable)
			{
				IsChild = IsChild,
				Expression = ExpressionCode,
			};

			return data;
		}

		protected override void WriteXmlCore(XmlWriter writer)
		{
			CreateData().WriteXml(writer);
		}

		protected override string Serialize()
		{
			return XmlSerializerManager.Serialize(CreateData(), Connection, true, true);
		}

		/// <summary>
		/// New-schema readers are parsed in place, while older ones hold a serialized string in the
		/// element text. The method always reports success.
		/// </summary>
		protected override bool ReadXmlCore(XmlReader reader)
		{
			if (DataAdapterXmlHelper.IsNewSchema(reader))
			{
				_data = new VariableExpressionHandlerData();
				_data.ReadXml(reader);
			}
			else
			{
				string data = reader.ReadString();
				_data = XmlSerializerManager.Deserialize<VariableExpressionHandlerData>(data, Connection, true);
			}

			return true;
		}

		/// <summary>
		/// Applies the parsed data once. Setting _data to null at the end turns later calls into
		/// no-ops.
		/// </summary>
		protected override void OnDeserialize()
		{
			VariableExpressionHandlerData data = _data;
			if (data == null)
			{
				return;
			}

			_variable = CreateVariable(data);

			IsChild = data.IsChild;

			_expressionCode = data.Expression;

			_data = null;
		}
	}
}
