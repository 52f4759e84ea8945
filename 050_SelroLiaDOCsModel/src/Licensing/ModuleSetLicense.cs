/*
 * Builds a license that bundles other module licenses, so its function list is the distinct union
 * of the members' functions plus any extra functions, and the members stay readable through
 * Modules.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Licensing
{
	/// <summary>
	/// Комплект модулей.
	/// </summary>
	public sealed class ModuleSetLicense : ModuleLicense
	{
		private readonly ReadOnlyCollection<ModuleLicense> _modules;


		/// <summary>
		/// Example: modules with functions {A, B} and {B, C} plus extra {C} give the base list {A,
		/// B, C}.
		/// </summary>
		internal ModuleSetLicense(
			LicenseId id,
			string name,
			ModuleLicense[] modules,
			LicenseFunction[] functions)
			: base(
				  id,
				  name,
				  modules.SelectMany(m => m.Functions).Concat(functions).Distinct().ToArray())
		{
			_modules = new ReadOnlyCollection<ModuleLicense>(modules);
		}

		/// <summary>
		/// With no extra functions, the set grants exactly its modules' combined functions.
		/// </summary>
		internal ModuleSetLicense(LicenseId id, string name, params ModuleLicense[] modules)
			: this(id, name, modules, Array.Empty<LicenseFunction>())
		{
		}

		/// <summary>
		/// Лицензии модулей, входящих в данный комплект.
		/// </summary>
		public IList<ModuleLicense> Modules => _modules;

		/// <summary>
		/// Является ли лицензия комплектом.
		/// </summary>
		public override bool IsModuleSet => true;

		internal override string GetFullName()
		{
			return string.Format(Resources.Strings.Texts.ModuleSetFullNameFormat, Name);
		}
	}
}
