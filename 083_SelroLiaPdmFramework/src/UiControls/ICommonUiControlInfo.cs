/*
 * Name, string uid and icon that describe a common UI control.
 */
using System;
using System.Drawing;

namespace SelroLia.PdmFramework.UiControls
{
	public interface ICommonUiControlInfo
	{
		String Name { get; }
		String Uid { get; }
		Icon Icon { get; }
	}
}
