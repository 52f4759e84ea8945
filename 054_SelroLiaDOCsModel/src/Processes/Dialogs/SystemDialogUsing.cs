/*
 * Tracks, for one system dialog, whether it is visible and an optional visibility formula, and
 * marks the usage changed only when either value really changes. The base class takes a snapshot
 * of these values and restores it through the cache hooks, and compares against it to detect
 * edits. The values are stored in one of two layouts, chosen by the schema the helper reports for
 * the reader or writer. The new layout uses attributes only, and the old one uses a FormulaVisible
 * attribute plus a Visible child element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SelroLia.DOCs.Common;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Dialogs
{
	public class SystemDialogUsing : BaseDialogUsing
	{
		private bool _visible;
		/// <summary>
		/// The cache fields hold the snapshot taken by CacheChangeableData and are read back only
		/// by RestoreChangeableData and VerifyChanges.
		/// </summary>
		private bool _visibleCache;

		private string _formulaVisible;
		private string _formulaVisibleCache;

		public SystemDialogUsing(SystemDialogData dialog)
			: base(dialog)
		{
			// A new usage starts with the dialog's default visibility and no formula.
			_visible = dialog.IsVisibleByDefault;
		}

		/// <summary>
		/// Used by Clone, this copies the current values but not the cached snapshot.
		/// </summary>
		internal SystemDialogUsing(SystemDialogUsing source) : base(source)
		{
			_visible = source._visible;
			_formulaVisible = source._formulaVisible;
		}

		public new SystemDialogData Dialog => (SystemDialogData)base.Dialog;

		public bool Visible
		{
			get => _visible;
			set
			{
				// Assigning the value already held leaves IsChanged untouched.
				if (_visible == value)
					return;

				_visible = value;
				IsChanged = true;
			}
		}

		public string FormulaVisible
		{
			get => _formulaVisible;
			set
			{
				if(_formulaVisible == value)
					return;

				_formulaVisible = value;
				IsChanged = true;
			}
		}

		protected override void CacheChangeableData()
		{
			base.CacheChangeableData();
			_visibleCache = _visible;
			_formulaVisibleCache = _formulaVisible;
		}

		protected override void RestoreChangeableData()
		{
			base.RestoreChangeableData();
			_visible = _visibleCache;
			_formulaVisible = _formulaVisibleCache;
		}

		protected override bool VerifyChanges()
		{
			// Edits that end at the snapshot count as no change: with a cached true, setting
			// Visible to false and back to true yields false here.
			return base.VerifyChanges() || _visibleCache != _visible || _formulaVisibleCache != _formulaVisible;
		}

		internal override void WriteXml(XmlWriter writer)
		{
			if (Objects.DataAdapterXmlHelper.IsNewSchema(writer))
			{
				writer.WriteAttribute("Visible", Visible);
				// A blank or whitespace-only formula is not written at all.
				if (!string.IsNullOrWhiteSpace(_formulaVisible))
					writer.WriteAttributeString("FormulaVisible", _formulaVisible);
			}
			else
			{
				// The attribute is written before the Visible element because XmlWriter cannot add
				// attributes after element content.
				if (!string.IsNullOrWhiteSpace(_formulaVisible))
					writer.WriteAttributeString("FormulaVisible", _formulaVisible);

				writer.WriteElementString("Visible", Visible.ToString());
			}
		}

		internal override void ReadXml(XmlReader reader)
		{
			if (Objects.DataAdapterXmlHelper.IsNewSchema(reader))
			{
				// False is passed as the fallback for when the Visible attribute is absent.
				_visible = reader.GetBoolAttribute("Visible", false);
				_formulaVisible = reader.GetAttribute("FormulaVisible");
				return;
			}

			// The attribute is read before ReadStartElement moves the reader off the element that
			// carries it.
			_formulaVisible = reader.GetAttribute("FormulaVisible");
			reader.ReadStartElement();
			// Unparseable text counts as visible: "abc" fails TryParse and gives true, while
			// "False" parses and gives false.
			_visible = !bool.TryParse(reader.ReadString(), out var value) || value;
			reader.ReadEndElement();
		}

		internal override BaseDialogUsing Clone() => new SystemDialogUsing(this);

		/// <summary>
		/// Returns the first visible system usage among those given and ignores other usage types.
		/// If none is visible, this instance is returned.
		/// </summary>
		public override BaseDialogUsing Merge(IEnumerable<BaseDialogUsing> dialogs)
		{
			return
				dialogs
					.OfType<SystemDialogUsing>()
					.FirstOrDefault(d => d.Visible) ?? this;
		}
	}
}
