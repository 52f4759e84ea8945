using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.ServerProfiler.Common.PropertiesTracking;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
	/// <summary>
	/// A node of the profiler's statistics and deadlocks trees: its text, its child nodes, its
	/// parent, the tree's expanded and selected state, and the changes made to its tracked
	/// properties since it was read from its model (written back by <see cref="Update"/>).
	/// </summary>
	public abstract class TreeViewItemBase : ViewModelBase
	{
		private ObservableCollection<TreeViewItemBase> _items;
		private bool _isExpanded;
		private bool _isSelected;
		private bool _isChanged;

		protected TreeViewItemBase()
		{
			PropertiesTracking.RegisterType(GetType());
		}

		public abstract string Description { get; set; }

		public TreeViewItemBase Parent { get; set; }

		public virtual ObservableCollection<TreeViewItemBase> Items
		{
			get => _items;
			set => SetPropertyValue(ref _items, value);
		}

		public bool IsExpanded
		{
			get => _isExpanded;
			set => SetPropertyValue(ref _isExpanded, value);
		}

		public bool IsSelected
		{
			get => _isSelected;
			set => SetPropertyValue(ref _isSelected, value);
		}

		/// <summary>
		/// True once a tracked property was changed after the node was read.
		/// </summary>
		public bool IsChanged
		{
			get => _isChanged;
			set => SetPropertyValue(ref _isChanged, value);
		}

		/// <summary>
		/// Takes the values read from the model as the unchanged state.
		/// </summary>
		public virtual void Read()
		{
			IsChanged = false;
		}

		/// <summary>
		/// Writes the changed values back to the model.
		/// </summary>
		public virtual void Update()
		{
			IsChanged = false;
		}

		/// <summary>
		/// A change of a tracked property marks the node changed.
		/// </summary>
		protected override bool SetPropertyValue<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
		{
			if (!base.SetPropertyValue(ref storage, value, propertyName))
			{
				return false;
			}

			if (PropertiesTracking.IsTrackedProperty(GetType(), propertyName))
			{
				IsChanged = true;
			}

			return true;
		}

		public override string ToString() => Description;
	}
}
