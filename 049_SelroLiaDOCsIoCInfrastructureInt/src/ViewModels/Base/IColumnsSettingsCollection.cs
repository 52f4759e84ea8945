/*
 * Column settings list that serializes itself to XML and raises property change notifications.
 * Beside the columns it carries grid-wide options for grouping, group panel, column headers and
 * image height.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
	public interface IColumnsSettingsCollection : IList<IBaseColumnSettingsData>, IXmlSerializable, INotifyPropertyChanged
	{
		bool ShowGroupPanel { get; set; }
		bool AutoExpandAllGroups { get; set; }
		bool AllowGrouping { get; set; }
		bool AllowMergedGrouping { get; set; }
		int ImagesHeight{ get; set; }
		bool ShowGroupedColumns { get; set; }
		bool ShowColumnHeaders{ get; set; }
	}
}
