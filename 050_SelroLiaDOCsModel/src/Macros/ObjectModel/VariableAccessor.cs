/*
 * Exposes a variable collection to macros through a string indexer that reads or writes the Value
 * of the named variable.
 */
using System;

using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Indexer that lets macros read and write variables (of a filter) by name.
	/// </summary>
	public class VariableAccessor : MarshalByRefObject
	{
		private readonly VariableCollection _variables;

		internal VariableAccessor(VariableCollection variables, MacroContext context)
		{
			_variables = variables;
			this.Context = context;
			// Each accessor registers itself with the context as soon as it is built.
			this.Context.Register(this);
		}

		internal MacroContext Context { get; private set; }

		protected VariableCollection Variables => _variables;

		/// <summary>
		/// Переменная
		/// </summary>
		/// <param name="name">Имя переменной</param>
		public object this[string name]
		{
			get
			{
				return GetVariable(name).Value;
			}
			set
			{
				GetVariable(name).Value = value;
			}
		}

		/// <summary>
		/// A null collection and an unknown name both end in ArgumentException, so the indexer
		/// never yields a default for a missing variable.
		/// </summary>
		private Variable GetVariable(string variableName)
		{
			return _variables?.Find(variableName)
				?? throw new ArgumentException(string.Format(Messages.VariableNotFoundError, variableName), nameof(variableName));
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
