/*
 * Maps view-model types to DataTemplates that create registered view types, so WPF can pick a view
 * for a view model at run time. RegisterView wraps the view type in a FrameworkElementFactory
 * template. GetTemplate looks for an exact type, then the open generic definition, and optionally
 * walks up the base types.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SelroLia.DOCs.InstanceFinder.Wpf.Framework
{
	public static class ViewsRepository
	{
		[DebuggerDisplay("{ViewModelType.FullName}")]
		private class ViewInfo
		{
			public Type ViewModelType;

			public DataTemplate ViewTemplate;
		}

		/// <summary>
		/// A static list shared by all callers. Registering the same view-model type twice keeps
		/// both entries, but lookups return the first.
		/// </summary>
		private static List<ViewInfo> _items = new List<ViewInfo>();

		public static void RegisterView(Type viewModelType, Type viewType)
		{
			FrameworkElementFactory factory = new FrameworkElementFactory(viewType);
			ViewInfo view = new ViewInfo
			{
				ViewModelType = viewModelType,
				ViewTemplate = new DataTemplate
				{
					DataType = viewModelType,
					VisualTree = factory
				}
			};
			_items.Add(view);
		}

		public static DataTemplate GetTemplate(Type viewModel, bool searchByBaseType = false)
		{
			ViewInfo viewInfo = _items.FirstOrDefault((ViewInfo i) => i.ViewModelType == viewModel);
			if (viewInfo != null)
			{
				return viewInfo.ViewTemplate;
			}
			// A view registered for an open generic such as Page<> serves every constructed form
			// such as Page<int>.
			if (viewModel.IsConstructedGenericType)
			{
				viewModel = viewModel.GetGenericTypeDefinition();
				viewInfo = _items.FirstOrDefault((ViewInfo i) => i.ViewModelType == viewModel);
				if (viewInfo != null)
				{
					return viewInfo.ViewTemplate;
				}
			}
			if (searchByBaseType)
			{
				// The base-type walk starts from the generic definition when the previous step
				// replaced a constructed type. Each generic base is reduced to its definition, so
				// Derived : Base<string> matches a view registered for Base<>. Returns null once
				// object's null BaseType is reached.
				viewModel = viewModel.BaseType;
				while (viewModel != null)
				{
					if (viewModel.IsGenericType)
					{
						viewModel = viewModel.GetGenericTypeDefinition();
					}
					viewInfo = _items.Find((ViewInfo i) => i.ViewModelType == viewModel);
					if (viewInfo != null)
					{
						return viewInfo.ViewTemplate;
					}
					viewModel = viewModel.BaseType;
				}
			}
			return null;
		}
	}
}
