/*
 * Declares a view model for one progress step, holding a numeric progress, a StepResult, detail
 * text and an Exception, all settable.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Enums.References;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References.Files
{
	public interface IProgressStep : IDataObjectViewModel
	{
		double Progress { get; set; }
		StepResult Result { get; set; }
		string Details { get; set; }
		Exception Exception { get; set; }
	}
}
