using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SelroLia.DOCs.Model.Processes.Variables
{
	/// <summary>
	/// The procedure's templates of variables (<see cref="VariablesTemplate"/>), kept in the
	/// procedure's extended data; it counts as changed once a template was added, removed or
	/// replaced, until <see cref="SetChanged"/> resets it.
	/// </summary>
	[Serializable]
	public sealed class VariablesTemplateCollection : Collection<VariablesTemplate>
	{
		private bool _isChanged;

		internal bool IsChanged => _isChanged;

		/// <summary>
		/// Adds the templates read with the procedure's data; they leave the collection's changed
		/// state as it was.
		/// </summary>
		public void AddRange(IEnumerable<VariablesTemplate> templates)
		{
			if (templates == null)
				throw new ArgumentNullException(nameof(templates));

			var isChanged = _isChanged;
			foreach (var template in templates)
				Add(template);

			_isChanged = isChanged;
		}

		internal void SetChanged(bool value)
		{
			_isChanged = value;
		}

		protected override void InsertItem(int index, VariablesTemplate item)
		{
			base.InsertItem(index, item ?? throw new ArgumentNullException(nameof(item)));
			_isChanged = true;
		}

		protected override void SetItem(int index, VariablesTemplate item)
		{
			base.SetItem(index, item ?? throw new ArgumentNullException(nameof(item)));
			_isChanged = true;
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			_isChanged = true;
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			_isChanged = true;
		}
	}
}
