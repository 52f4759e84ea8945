/*
 * Wraps a WPF DrawingGroup so callers can use it through the framework's IDrawingGroup interface,
 * passing transform, opacity, opening and cloning through to the native group. Children are
 * exposed through a list adapter over the native children, which wraps native drawings as adapters
 * and unwraps adapters back into native drawings.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Interfaces;
using SelroLia.DOCs.UI.Utils.UIFramework;
using System.Windows.Media;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Transformations;
using Transform = SelroLia.DOCs.UI.Utils.Common.UIFramework.Transformations.Transform;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.UI.Utils.Adapters.UI
{
	public class DrawingGroupAdapter : DrawingAdapter, IDrawingGroup, IEquatable<DrawingGroupAdapter>
	{
		/// <summary>
		/// Starts with new dictionaries; the internal overload lets callers supply an existing
		/// instance.
		/// </summary>
		public DrawingGroupAdapter(DrawingGroup drawing) :
			this(drawing, new DrawingDictionaries())
		{
		}
		internal DrawingGroupAdapter(DrawingGroup drawing, DrawingDictionaries dictionaries) :
			base(drawing, dictionaries)
		{
			Children = new DrawingCollectionAdapter(drawing.Children);
		}
		public new DrawingGroup NativeDrawing
		{
			get { return (DrawingGroup)base.NativeDrawing; }
		}

		#region IDrawingGroup Members

		public Transform Transform
		{
			get { return NativeDrawing.Transform.ToCommonTransform(); }
			set { NativeDrawing.Transform = value.ToWindowsTransform(); }
		}
		public IList<IDrawing> Children { get; private set; }
		private class DrawingCollectionAdapter : ListAdapter<IDrawing, Drawing>
		{
			public DrawingCollectionAdapter(IList<Drawing> list) :
				base(list)
			{
			}

			protected override IDrawing ConvertFromInternalTypeCore(Drawing obj)
			{
				DrawingGroup group = obj as DrawingGroup;
				if (group != null)
				{
					// A nested group gets its own fresh dictionaries, not this parent's.
					return new DrawingGroupAdapter(group);
				}
				return new DrawingAdapter(obj);
			}
			protected override Drawing ConvertToInternalTypeCore(IDrawing obj)
			{
				// The cast throws InvalidCastException if the adaptee is not a Drawing.
				return (Drawing)obj.Adaptee;
			}
		}
		public double Opacity
		{
			get { return NativeDrawing.Opacity; }
			set { NativeDrawing.Opacity = value; }
		}

		public IDrawingContext Open()
		{
			// The context reuses this adapter's dictionaries.
			return new DrawingContextAdapter(NativeDrawing.Open(), this.Dictionaries);
		}
		public IDrawingGroup Clone()
		{
			// The clone is wrapped with fresh dictionaries.
			return new DrawingGroupAdapter(NativeDrawing.Clone());
		}

		#endregion

		#region IEquatable<DrawingGroupAdapter> Members

		public bool Equals(DrawingGroupAdapter other)
		{
			return other != null && NativeDrawing.Equals(other.NativeDrawing);
		}

		#endregion

		public override bool Equals(object other)
		{
			return Equals(other as DrawingGroupAdapter);
		}
		public override int GetHashCode()
		{
			// A null other yields false through the typed overload.
			return Adaptee.GetHashCode();
		}
	}
}
