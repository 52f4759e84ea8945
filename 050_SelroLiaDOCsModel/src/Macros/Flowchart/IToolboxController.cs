/*
 * Toolbox registry that lists toolboxes, activity types, base types and items, finds a toolbox by
 * interface name, and registers metadata and icons.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IToolboxController
	{
		#region Methods
		List<IToolboxActivityInfo> Toolboxes { get; }
		List<Type> ActivityTypes { get; }
		List<Type> BaseActivityTypes { get; }
		List<IToolboxItemActivityInfo> ActivityItems { get; }

		IToolboxActivityInfo this[string toolboxInterfaceName] { get; }

		bool IsRegisterIcons { get; }

		void RegisterMetadata(object builder);

		void RegisterIcons();
		#endregion
	}
}
