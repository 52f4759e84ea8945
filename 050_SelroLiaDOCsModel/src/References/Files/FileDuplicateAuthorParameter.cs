using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Files
{
	/// <summary>
	/// Параметр "Копия" карточки файла: автор дубликата файла.
	/// </summary>
	public class FileDuplicateAuthorParameter : Int32Parameter
	{
		internal FileDuplicateAuthorParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{ }

		public override Boolean IsReadOnly => true;

		protected override Object GetValue()
		{
			// Zero means the file is no duplicate, so null is returned instead of zero.
			if (_value != 0)
			{
				return base.GetValue();
			}

			return null;
		}
	}
}
