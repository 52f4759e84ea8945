/*
 * Wraps a process dynamic-type variable for macro code and registers the wrapper with the macro
 * context when it is built. Reading Proxy looks up a creator for the variable's type in
 * ProcessVariable._variableProxy and calls it with the stored value, context and language. The
 * result is cached, and a lookup that finds no creator is also remembered.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Processes
{
	public class DynamicTypeAccessor : MarshalByRefObject, IProxyValue
	{
		private object _proxy;
		/// <summary>
		/// Set when no creator exists for the type, so later reads skip the lookup and return null.
		/// </summary>
		private bool _isProxyEmpty;

		internal DynamicTypeAccessor(Model.Processes.Variables.DynamicType dynamicType, MacroContext context, Language language)
		{
			DynamicType = dynamicType;
			Context = context;
			Language = language;

			Context.Register(this);
		}

        #region Свойства и методы

        internal Model.Processes.Variables.DynamicType DynamicType { get; }

		internal MacroContext Context { get; }

		internal Language Language { get; }

		public override object InitializeLifetimeService()
		{
			// A null lease from InitializeLifetimeService keeps this remoted object alive
			// indefinitely instead of expiring.
			return null;
		}

		object IProxyValue.GetRealValue()
		{
			return DynamicType;
		}

        #endregion

        #region Динамические свойства

        /// <summary>
        /// Прокси
        /// </summary>
        /// <include file='..\Docs\MacroObject.xml' path='Objects/Object[@Name="Proxy"]/*'/>
        public object Proxy
		{
			get
			{
				// If the creator returns null, _proxy stays null and the flag stays false, so the
				// next read calls the creator again.
				if (!_isProxyEmpty && _proxy == null)
				{
					if (ProcessVariable._variableProxy.TryGetValue(DynamicType.Type, out Func<object, MacroContext, Language, object> creator)
						&& creator != null)
					{
						_proxy = creator(DynamicType.Value, Context, Language);
					}
					else
					{
						_isProxyEmpty = true;
					}
				}

				return _proxy;
			}
		}

		/// <summary>
		/// Прокси
		/// </summary>
		/// <include file='..\Docs\MacroObject.xml' path='Objects/Object[@Name="Proxy"]/*'/>
		public object Прокси => Proxy;

        #endregion
    }
}
