/*
 * Base for the application's view models: a view model holding the settings object pushes it down
 * as the DevExpress parameter of each child it created, and each child then stores it and
 * re-announces all its public non-command properties so bindings reread the new settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using DevExpress.Mvvm;
using SelroLia.DOCs.DbObfuscatorCore;

namespace SelroLia.DOCs.DbObfuscatorUI.ViewModels
{
    public abstract class DdoViewModel : ViewModelBase
    {
        private string[] _dataPropertiesNames;
        private List<DdoViewModel> _childViewModels;
        private DdoSettings _ddoSettings;

        protected DdoSettings DdoSettings
        {
            get => _ddoSettings;
            set
            {
                _ddoSettings = value ?? throw new ArgumentNullException(nameof(_ddoSettings));
                // Assigning a child's Parameter runs its OnParameterChanged, so one assignment
                // here refreshes the whole tree of children.
                _childViewModels?.ForEach(vm => ((ISupportParameter)vm).Parameter = value);
            }
        }

        public virtual void Initialize()
        {
            _childViewModels?.ForEach(vm => vm.Initialize());
        }

        public virtual void UpdateProperties()
        {
            // Names are found by reflection on the first call and reused afterwards.
            RaisePropertiesChanged(_dataPropertiesNames ?? (_dataPropertiesNames = GetDataPropertiesNames()));
        }

        protected TViewModel CreateChildViewModel<TViewModel>() where TViewModel : DdoViewModel, new()
        {
            if (_childViewModels == null)
            {
                _childViewModels = new List<DdoViewModel>();
            }

            var viewModel = new TViewModel();
            ((ISupportParentViewModel)viewModel).ParentViewModel = this;

            _childViewModels.Add(viewModel);

            return viewModel;
        }

        protected override void OnParameterChanged(object parameter)
        {
            // Any other parameter type is ignored.
            if (parameter is DdoSettings ddoSettings)
            {
                DdoSettings = ddoSettings;
                UpdateProperties();
            }
        }

        private string[] GetDataPropertiesNames()
        {
            var names = GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.Public)
                .Where(p => p.PropertyType != typeof(ICommand))
                .Select(p => p.Name)
                .ToArray();

            return names;
        }
    }
}
