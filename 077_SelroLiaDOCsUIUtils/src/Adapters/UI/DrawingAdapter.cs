/*
 * Wraps a WPF Drawing behind the IDrawing and IFreezable interfaces, giving its bounds as a common
 * Rectangle and comparing adapters by the wrapped drawing. The public constructor gives each
 * adapter a new DrawingDictionaries, while the internal one lets callers pass a shared one.
 */
using SelroLia.DOCs.IoC.Infrastructure.Structs.UI;
using SelroLia.DOCs.UI.Utils.Common.UIFramework.Interfaces;
using SelroLia.DOCs.UI.Utils.UIFramework;
using System;
using System.Windows.Media;

namespace SelroLia.DOCs.UI.Utils.Adapters.UI
{
    public class DrawingAdapter : IDrawing, IFreezable, IEquatable<DrawingAdapter>
    {
        private readonly Drawing _drawing;
        private readonly DrawingDictionaries _dictionaries;

        public DrawingAdapter(Drawing drawing)
            : this(drawing, new DrawingDictionaries())
        {
        }

        internal DrawingAdapter(Drawing drawing, DrawingDictionaries dictionaries)
        {
            _drawing = drawing;
            _dictionaries = dictionaries;
        }
        
        public object Adaptee
        {
            get { return _drawing; }
        }

        public Rectangle Bounds
        {
            // Recomputed from the native drawing on every read.
            get { return NativeDrawing.Bounds.ToCommonRectangle(); }
        }

        public Drawing NativeDrawing
        {
            get { return _drawing; }
        }

        private protected DrawingDictionaries Dictionaries
        {
            get { return _dictionaries; }
        }

        public void Freeze()
        {
            // Freeze throws on a drawing that cannot be frozen, so this check turns that case into
            // a no-op.
            if(NativeDrawing.CanFreeze)
                NativeDrawing.Freeze();
        }

        public bool Equals(DrawingAdapter other)
        {
            // A null other gives false.
            return other != null && NativeDrawing.Equals(other.NativeDrawing);
        }

        public override bool Equals(object other)
        {
            return Equals(other as DrawingAdapter);
        }

        public override int GetHashCode()
        {
            // Hashes the same wrapped drawing that Equals compares.
            return Adaptee.GetHashCode();
        }
    }
}
