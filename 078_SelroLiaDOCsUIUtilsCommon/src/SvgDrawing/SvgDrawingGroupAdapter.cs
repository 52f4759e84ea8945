/*
 * Adapts an SVG group element to the drawing-group and drawing-context interfaces, so callers
 * build SVG by issuing draw and push calls. Each Draw call creates an SVG shape, applies brush and
 * pen, and appends it to the current group: the top of a stack of nested child groups, or the root
 * group when the stack is empty. PushClip, PushOpacity and PushTransform open a new child group
 * that receives later draws until a matching Pop. Masks and clip paths are stored in a lazily
 * created definitions list on the root group and named by a shared id generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Svg.DataTypes;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.IoC.Infrastructure.Structs.UI;
using SelroLia.DOCs.UI.Utils.Common.UIFramework;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Enums;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Interfaces;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Transformations;

namespace SelroLia.DOCs.UI.Utils.Common.SvgDrawing
{
	public class SvgDrawingGroupAdapter : SvgDrawingAdapter, IDrawingGroup, IDrawingContext, System.IEquatable<SvgDrawingGroupAdapter>
	{
		internal SvgDrawingGroupAdapter(Svg.SvgGroup fragment, SvgIdGenerator generator)
		: base(fragment)
		{
			_generator = generator;
			// Children is a live view over the SVG group's child list, so adding or removing here
			// changes the SVG tree directly.
			Children = new DrawingCollectionAdapter(fragment.Children, generator);
		}

		public string FrameWorkName => "Svg";
		public new Svg.SvgGroup NativeElement => (Svg.SvgGroup)base.NativeElement;

		public IList<IDrawing> Children { get; }

		public double Opacity
		{
			get => NativeElement.Opacity;
			set => NativeElement.Opacity = (float)value;
		}

		/// <summary>
		/// Draw calls target this group, so they land inside the innermost pushed clip, opacity or
		/// transform group.
		/// </summary>
		private Svg.SvgGroup CurGroup
		{
			get
			{
				if (_subGroups.Any())
					return _subGroups.Peek();

				return NativeElement;
			}
		}

		/// <summary>
		/// Created on first use by a mask or clip and appended to the root group rather than the
		/// current subgroup, so all definitions share one list.
		/// </summary>
		private Svg.SvgDefinitionList Definitions
		{
			get
			{
				if (_definitions is null)
				{
					_definitions = new Svg.SvgDefinitionList();
					NativeElement.Children.Add(Definitions);
				}

				return _definitions;
			}
		}

		public Transform Transform
		{
			get => NativeElement.Transforms.ToCommonTransform();
			set => NativeElement.Transforms = value.ToSvgTransform();
		}

		public IDrawingGeometry CombineGeometry(GeometryCombineMode mode, IDrawingGeometry geometry1, IDrawingGeometry geometry2)
		{
			// Deep copies leave the callers' elements untouched, because the copies are moved into
			// new parents below.
			Svg.SvgElement g1 = ((SvgDrawingAdapter)geometry1).NativeElement.DeepCopy();
			Svg.SvgElement g2 = ((SvgDrawingAdapter)geometry2).NativeElement.DeepCopy();

			// Brush and stroke are cleared so the result is pure geometry; DrawGeometry applies
			// paint later.
			g1.SetBrush(null);
			g1.SetStroke(null);
			g2.SetBrush(null);
			g2.SetStroke(null);

			// Only Exclude gets special handling; every other mode falls through to a union.
			if (mode == GeometryCombineMode.Exclude)
				return ExcludeGeometry(g1, g2);

			return UnionGeometry(g1, g2);
		}

		public IDrawingGeometry UnionGeometry(Svg.SvgElement geometry1, Svg.SvgElement geometry2)
		{
			var svgGroup = new Svg.SvgGroup();
			svgGroup.Children.Add(geometry1);
			svgGroup.Children.Add(geometry2);

			return new SvgDrawingAdapter(svgGroup);
		}

		/// <summary>
		/// The result shows geometry1 minus geometry2. Under SVG mask rules, white areas stay
		/// visible and black areas hide, so the white geometry1 and black geometry2 cut the second
		/// shape out of the first.
		/// </summary>
		public IDrawingGeometry ExcludeGeometry(Svg.SvgElement geometry1, Svg.SvgElement geometry2)
		{
			// The copy is taken before the brushes change, so the displayed shape keeps its
			// unpainted state while the originals move into the mask.
			var sGroup = geometry1.DeepCopy();

			geometry1.SetBrush(new CommonBrush(ArgbColor.White));
			geometry2.SetBrush(new CommonBrush(ArgbColor.Black));

			var svgMask = new Svg.SvgMask();
			svgMask.Children.Add(geometry1);
			svgMask.Children.Add(geometry2);

			svgMask.ID = _generator.GetNextId("mask");
			Definitions.Children.Add(svgMask);

			sGroup.CustomAttributes.Add("mask", $"url(#{svgMask.ID})");
			return new SvgDrawingAdapter(sGroup);
		}

		public IDrawingGroup CreateDrawingGroup()
		{
			return new SvgDrawingGroupAdapter(new Svg.SvgGroup(), _generator);
		}

		public IDrawingGeometry CreateEllipse(Point center, double radiusX, double radiusY)
		{
			return new SvgDrawingAdapter(new Svg.SvgEllipse
			{
				CenterX = (float)center.X,
				CenterY = (float)center.Y,
				RadiusX = (float)radiusX,
				RadiusY = (float)radiusY,
			});
		}

		/// <summary>
		/// For example, a rectangle at X=10, Y=20, 40 wide and 30 high gives radii 20 and 15 and a
		/// centre at (30, 35).
		/// </summary>
		public IDrawingGeometry CreateEllipse(Rectangle rectangle)
		{
			var svgEllipse = new Svg.SvgEllipse();
			svgEllipse.RadiusX = (float)(rectangle.Width / 2.0);
			svgEllipse.RadiusY = (float)(rectangle.Height / 2.0);
			svgEllipse.CenterX = (float)rectangle.X + svgEllipse.RadiusX;
			svgEllipse.CenterY = (float)rectangle.Y + svgEllipse.RadiusY;

			return new SvgDrawingAdapter(svgEllipse);
		}

		public IDrawingGeometry CreateLine(Point point0, Point point1)
		{
			return new SvgDrawingAdapter(new Svg.SvgLine
			{
				StartX = (float)point0.X,
				StartY = (float)point0.Y,
				EndX = (float)point1.X,
				EndY = (float)point1.Y,
			});
		}

		public IDrawingGeometry CreatePath(string path)
		{
			return new SvgDrawingAdapter(new Svg.SvgPath
			{
				PathData = Svg.SvgPathBuilder.Parse(path.AsSpan()),
			});
		}

		public IDrawingGeometry CreateRectangle(Rectangle rectangle)
		{
			return new SvgDrawingAdapter(new Svg.SvgRectangle
			{
				X = (float)rectangle.X,
				Y = (float)rectangle.Y,
				Width = (float)rectangle.Width,
				Height = (float)rectangle.Height,
			});
		}

		public IDrawingGeometry CreateRectangle(Rectangle rectangle, double radiusX, double radiusY)
		{
			return new SvgDrawingAdapter(new Svg.SvgRectangle
			{
				X = (float)rectangle.X,
				Y = (float)rectangle.Y,
				Width = (float)rectangle.Width,
				Height = (float)rectangle.Height,
				CornerRadiusX = (float)radiusX,
				CornerRadiusY = (float)radiusY,
			});
		}

		public IDrawingGeometry CreateStreamGeometry()
		{
			throw new System.NotImplementedException();
		}

		public void DrawDrawing(IDrawing drawing)
		{
			// The element is appended as it is, so drawing one instance twice tries to place the
			// same element under two parents.
			CurGroup.Children.Add(((SvgDrawingAdapter)drawing).NativeElement);
		}

		public void DrawEllipse(CommonBrush brush, CommonPen pen, Point center, double radiusX, double radiusY)
		{
			var adapter = (SvgDrawingAdapter)CreateEllipse(center, radiusX, radiusY);
			adapter.NativeElement.SetBrush(brush);
			adapter.NativeElement.SetStroke(pen);
			CurGroup.Children.Add(adapter.NativeElement);
		}

		public void DrawGeometry(CommonBrush brush, CommonPen pen, string geometryPath)
		{
			var adapter = (SvgDrawingAdapter)CreatePath(geometryPath);
			adapter.NativeElement.SetBrush(brush);
			adapter.NativeElement.SetStroke(pen);
			CurGroup.Children.Add(adapter.NativeElement);
		}

		public void DrawGeometry(CommonBrush brush, CommonPen pen, IDrawingGeometry geometryPath)
		{
			var adapter = (SvgDrawingAdapter)geometryPath;
			adapter.NativeElement.SetBrush(brush);
			adapter.NativeElement.SetStroke(pen);
			CurGroup.Children.Add(adapter.NativeElement);
		}

		public void DrawImage(IoC.Infrastructure.Interfaces.Icons.IIconShell imageSource, Rectangle rectangle)
		{
		}

		public void DrawLine(CommonPen pen, Point point0, Point point1)
		{
			var adapter = (SvgDrawingAdapter)CreateLine(point0, point1);
			adapter.NativeElement.SetStroke(pen);
			CurGroup.Children.Add(adapter.NativeElement);
		}

		public void DrawRectangle(CommonBrush brush, CommonPen pen, Rectangle rectangle)
		{
			var adapter = (SvgDrawingAdapter)CreateRectangle(rectangle);
			adapter.NativeElement.SetBrush(brush);
			adapter.NativeElement.SetStroke(pen);
			CurGroup.Children.Add(adapter.NativeElement);
		}

		public void DrawRoundedRectangle(CommonBrush brush, CommonPen pen, Rectangle rectangle, double radiusX, double radiusY)
		{
			var adapter = (SvgDrawingAdapter)CreateRectangle(rectangle, radiusX, radiusY);
			adapter.NativeElement.SetBrush(brush);
			adapter.NativeElement.SetStroke(pen);
			CurGroup.Children.Add(adapter.NativeElement);
		}

		public void DrawText(CommonFormattedText formattedText, Point origin)
		{
			Svg.SvgText svgText = formattedText.ToSvgText();
			// SvgText holds X and Y as coordinate lists; one value each places the text at the
			// origin.
			svgText.X.Add((float)origin.X);
			svgText.Y.Add((float)origin.Y);
			CurGroup.Children.Add(svgText);
		}

		public Size MeasureTextSize(CommonFormattedText formattedText)
		{
			// The text element is never added to the tree; it is built only to read its bounds.
			Svg.SvgText svgText = formattedText.ToSvgText();
			return new Size(svgText.Bounds.Size.Width, svgText.Bounds.Size.Height);
		}

		/// <summary>
		/// The group serves as its own drawing context, so draws go straight into this group's SVG
		/// tree.
		/// </summary>
		public IDrawingContext Open()
		{
			return this;
		}

		public void Pop()
		{
			// Pop on an empty stack does nothing, so extra Pops cannot remove the root group.
			if (_subGroups.Any())
				_subGroups.Pop();
		}

		public void PushClip(string clipGeometry)
		{
			PushClip(CreatePath(clipGeometry));
		}

		public void PushClip(Rectangle clipRectangle)
		{
			PushClip(CreateRectangle(clipRectangle));
		}

		private void PushClip(IDrawingGeometry clipGeometry)
		{
			var clip = new Svg.SvgClipPath();
			clip.Children.Add(((SvgDrawingAdapter)clipGeometry).NativeElement);
			clip.ID = _generator.GetNextId("clip");
			Definitions.Children.Add(clip);
			// The new child group takes the clip reference, so only draws made before the matching
			// Pop are clipped.
			CreateChildGroup().ClipPath = new System.Uri($"url(#{clip.ID})", System.UriKind.RelativeOrAbsolute);
		}

		public void PushGuidelineSet(double[] guidelinesX, double[] guidelinesY)
		{
			// Pushing the current group again keeps push and pop counts matched, so the matching
			// Pop leaves the drawing target unchanged.
			_subGroups.Push(CurGroup);
		}

		public void PushOpacity(double opacity)
		{
			CreateChildGroup().Opacity = (float)opacity;
		}

		public void PushTransform(Transform transform)
		{
			CreateChildGroup().Transforms = transform.ToSvgTransform();
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// The child goes under the current group before it is pushed, so nested pushes build
		/// nested SVG groups.
		/// </summary>
		private Svg.SvgGroup CreateChildGroup()
		{
			var newGroup = new Svg.SvgGroup();
			CurGroup.Children.Add(newGroup);
			_subGroups.Push(newGroup);
			return newGroup;
		}

		public IDrawingGroup Clone()
		{
			// The clone gets a cloned id generator instead of sharing this one; the pushed group
			// stack is not carried over.
			return new SvgDrawingGroupAdapter((Svg.SvgGroup)NativeElement.Clone(), (SvgIdGenerator)_generator.Clone());
		}

		#region Equatable

		public bool Equals(SvgDrawingGroupAdapter other)
		{
			return other != null && NativeElement.Equals(other.NativeElement);
		}

		public override bool Equals(object other)
		{
			return Equals(other as SvgDrawingGroupAdapter);
		}

		public override int GetHashCode()
		{
			// The hash comes from Adaptee, while Equals compares NativeElement.
			return Adaptee.GetHashCode();
		}

		#endregion Equatable

		#region class DrawingCollectionAdapter

		private class DrawingCollectionAdapter : ListAdapter<IDrawing, Svg.SvgElement>
		{
			public DrawingCollectionAdapter(System.Collections.Generic.IList<Svg.SvgElement> list, SvgIdGenerator generator)
				: base(list)
			{
				_generator = generator;
			}

			/// <summary>
			/// Nested SVG groups come back as group adapters sharing the same generator, so their
			/// masks and clips draw ids from the same sequence.
			/// </summary>
			protected override IDrawing ConvertFromInternalTypeCore(Svg.SvgElement obj)
			{
				return obj is Svg.SvgGroup group
					? new SvgDrawingGroupAdapter(group, _generator)
					: new SvgDrawingAdapter(obj);
			}

			protected override Svg.SvgElement ConvertToInternalTypeCore(IDrawing obj)
			{
				return (Svg.SvgElement)obj.Adaptee;
			}

			private readonly SvgIdGenerator _generator;
		}

		/// <summary>
		/// The stack holds the groups opened by Push calls, innermost on top; it is empty while
		/// drawing goes to the root.
		/// </summary>
		private readonly Stack<Svg.SvgGroup> _subGroups = new Stack<Svg.SvgGroup>();
		private Svg.SvgDefinitionList _definitions;
		private SvgIdGenerator _generator;

		#endregion class DrawingCollectionAdapter
	}
}
