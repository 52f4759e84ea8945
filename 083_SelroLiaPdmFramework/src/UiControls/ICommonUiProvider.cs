/*
 * Lists working pages as control infos and creates a control from the string uid that such an info
 * carries.
 */
using System;
using System.Collections.Generic;
namespace SelroLia.PdmFramework.UiControls
{
	public enum UiType
	{
		WorkingPage,
		Reference,
		ObjectProperty,
	}

	public interface ICommonUiProvider
	{
		ICollection<ICommonUiControlInfo> GetAllWorkingPages();
		ICommonUiControl CreateUi(String uid);
	}
}
