namespace SelroLia.DOCs.Common
{
	public static partial class StringsHelper
	{
		/// <summary>
		/// Trims white space and one pair of enclosing name quotes ([name], "name" or `name`), so
		/// an escaped and a plain name give the same key.
		/// </summary>
		public static string Trim(string name)
		{
			if (name == null)
				return null;

			name = name.Trim();
			if (name.Length >= 2)
			{
				char first = name[0];
				char last = name[name.Length - 1];
				if ((first == '[' && last == ']') || (first == '"' && last == '"') || (first == '`' && last == '`'))
					name = name.Substring(1, name.Length - 2).Trim();
			}

			return name;
		}
	}
}
