/*
 * A read-only snapshot of one page's index, name, visibility, type and properties, taken from a
 * PageInfo; construction requires a non-null source.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService.SelroLiaCadDocument
{
	using System;

	public class SelroLiaPageInfo
	{
		internal SelroLiaPageInfo(PageInfo pageInfo)
		{
			if (pageInfo == null)
			{
				throw new ArgumentNullException(nameof(pageInfo));
			}

			Index = pageInfo.Index;
			Name = pageInfo.Name;
			Visible = pageInfo.Visible;
			// A raw type number that is not defined in SelroLiaPageType becomes Unknown instead of
			// an undefined enum value.
			PageType = (Enum.IsDefined(typeof(SelroLiaPageType), pageInfo.Type) ? (SelroLiaPageType)pageInfo.Type : SelroLiaPageType.Unknown); ;
			Properties = pageInfo.Properties;
		}

		public string Name { get; }
		public SelroLiaPageType PageType { get; }
		public int Index { get; }
		public bool Visible { get; }
		public PageProperties Properties { get; }

		public override string ToString()
		{
			return Name;
		}
	}
}
