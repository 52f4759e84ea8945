/*
 * Configuration item view model that exposes themes as objects. It stores a login-window image,
 * given as raw bytes, on a configuration model.
 */
using System.Collections.Generic;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Dialogs;
using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Administration.Configurations
{
	public interface IConfigurationsItemViewModelWpf
	{
		IEnumerable<object> Themes { get; }
		void SetImage(BaseConfiguration model, byte[] loginWindowImage);
	}
}
