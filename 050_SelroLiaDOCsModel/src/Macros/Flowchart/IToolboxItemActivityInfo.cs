/*
 * Describes one toolbox item: its texts, bitmap name and standard-icon flag, activity Type, return
 * Type and the property names to recalculate.
 */
using System;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IToolboxItemActivityInfo
	{
		#region Properties
		string Name { get; }

		string Category { get; }

		string BitmapName { get; }

		bool IsStandardIcon { get; }

		string Description { get; }

		string TypeDescription { get; }

		Type ActivityType { get; }

		string[] RecalcPropertyNames { get; }

		Type ReturnType { get; }
		#endregion
	}
}
