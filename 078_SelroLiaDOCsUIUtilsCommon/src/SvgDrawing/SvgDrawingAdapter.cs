/*
 * Wraps an SvgElement so it can be passed where the UI framework expects an IDrawing or
 * IDrawingGeometry, exposing the same element untyped through Adaptee and typed through
 * NativeElement.
 */
using Svg;
using System;
using SelroLia.DOCs.IoC.Infrastructure.Structs.UI;
using SelroLia.DOCs.UI.Utils.Common.UIFramework;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Interfaces;

namespace SelroLia.DOCs.UI.Utils.Common.SvgDrawing
{
    public class SvgDrawingAdapter : IDrawing, IDrawingGeometry, IEquatable<SvgDrawingAdapter>
    {
        private readonly SvgElement _element;

        public SvgDrawingAdapter(SvgElement element)
        {
            _element = element;
        }

        public object Adaptee => _element;

        public SvgElement NativeElement => _element;

        /// <summary>
        /// Reading Bounds throws NotSupportedException, and so does CreateGeometryContext, so this
        /// adapter provides no geometry.
        /// </summary>
        public Rectangle Bounds => throw new NotSupportedException();

        public IDrawingGeometryContext CreateGeometryContext()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Adapters are equal when their wrapped elements are equal by SvgElement.Equals, and
        /// GetHashCode hashes that same element, so equal adapters hash alike.
        /// </summary>
        public bool Equals(SvgDrawingAdapter other)
        {
            return other != null && NativeElement.Equals(other.NativeElement);
        }

        public override bool Equals(object other)
        {
            return Equals(other as SvgDrawingAdapter);
        }

        public override int GetHashCode()
        {
            return Adaptee.GetHashCode();
        }
    }
}
