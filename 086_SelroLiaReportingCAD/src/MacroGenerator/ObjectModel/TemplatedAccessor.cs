/*
 * Base for remotable wrappers that each hold one model object. Initialize assigns it, and a null
 * lease keeps the wrapper from expiring.
 */
using System;

namespace SelroLia.Reporting.CAD.MacroGenerator.ObjectModel
{
	public abstract class TemplatedAccessor<T> : MarshalByRefObject
		where T : class
	{
		internal TemplatedAccessor()
		{
		}

		internal virtual void Initialize(T template)
			=> Template = template;

		internal T Template { get; private set; }

		public override object InitializeLifetimeService()
			=> null;
	}
}
