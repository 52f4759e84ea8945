/*
 * Exposes an integer parameter as read-only, reporting null while its stored value is zero.
 */
using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Files
{
	/// <summary>
	/// Параметр "Источник копирования" карточки файла.
	/// </summary>
	public class FileDuplicateSourceParameter : Int32Parameter
	{
		internal FileDuplicateSourceParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{ }

		public override Boolean IsReadOnly => true;

		protected override Object GetValue()
		{
			// Zero counts as no source, so callers get null rather than 0; any other value goes
			// through the base getter.
			if (_value != 0)
			{
				return base.GetValue();
			}

			return null;
		}
	}
}
