using System;
using SelroLia.DOCs.Model.References.GlobalParameters;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Indexer that lets macros read and write global parameters by name or by identifier.
	/// </summary>
	public sealed class GlobalParameterAccessor : MarshalByRefObject
	{
		private readonly GlobalParameterReference _reference;

		internal GlobalParameterAccessor(GlobalParameterReference reference, MacroContext context)
		{
			_reference = reference;
			this.Context = context;
			this.Context.Register(this);
		}

		internal MacroContext Context { get; private set; }

		/// <summary>
		/// Глобальный параметр
		/// </summary>
		/// <param name="name">Имя или идентификатор параметра</param>
		public DynamicType this[string name]
		{
			get
			{
				return new DynamicType(GetGlobalParameter(name).Value.Value);
			}
			set
			{
				// A null value writes null into the parameter. The macro's value is a proxy, read through
				// AccessorManager (Mono runs a non-virtual getter on the proxy itself and reads no value).
				GetGlobalParameter(name).Modify(gp => gp.Value.Value = Types.Helpers.AccessorManager.GetRealValue(value), true, false, false);
			}
		}

		private GlobalParameter GetGlobalParameter(string globalParameterName)
		{
			// With no reference this returns null, so the indexer then fails with a null
			// dereference instead of the not-found message.
			if (_reference == null)
				return null;

			// Any string that parses as a Guid is looked up only by identifier, never by name.
			GlobalParameter gp = Guid.TryParse(globalParameterName, out var uid) ? _reference.Find(uid) : _reference.Find(globalParameterName);

			return gp ?? throw new ArgumentException(string.Format(Messages.GlobalParameterNotFoundError, globalParameterName), "globalParameterName");
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
