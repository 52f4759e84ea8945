// Stand-in for SelroLiaAPI (the CAD program's API): its document view control (a Windows Forms
// control showing a document's pages) with its mouse and object events, and the model points it
// hands out. It draws nothing: there is no CAD kernel, and documents need a session the stand-in
// refuses, so the control only holds what it is given.
using System;
using System.Collections.Generic;
using SelroLia.Model;

namespace SelroLia
{
    public delegate void ControlMouseDown(object sender, ControlEventArgs e);

    public delegate void ControlMouseUp(object sender, ControlEventArgs e);

    public delegate void ControlMouseDblClick(object sender, ControlEventArgs e);

    public delegate void ControlMouseMoved(object sender, ControlEventArgs e);

    /// <summary>
    /// A mouse event of the control: the point in the control (x, y) and in the model.
    /// </summary>
    public class ControlEventArgs : EventArgs
    {
        public ControlEventArgs(int x, int y, double modelX, double modelY)
        {
            this.x = x;
            this.y = y;
            ModelX = modelX;
            ModelY = modelY;
        }

        public int x { get; }

        public int y { get; }

        public double ModelX { get; }

        public double ModelY { get; }
    }

    public class Control : System.Windows.Forms.Control
    {
        public enum ViewStyleMode
        {
            Default,
            FullControl
        }

        public Document Document { get; set; }

        public Page Page { get; set; }

        public bool ShowPageTabs { get; set; }

        public bool ShowControlButtons { get; set; }

        public bool EnablePrintButton { get; set; }

        public bool Border { get; set; }

        public bool AutoSelectViewType { get; set; }

        /// <summary>
        /// True shows the document in a (3D) window, false its pages.
        /// </summary>
        public bool ViewType { get; set; }

        public bool EnableFragmentEditing { get; set; }

        public new event ControlMouseDown MouseDown;

        public new event ControlMouseUp MouseUp;

        public event ControlMouseDblClick MouseDblClick;

        public event ControlMouseMoved MouseMoved;

        public event EventHandler<SelroLiaCad.Controls.ControlObjectChangedEventArgs> ObjectChanged;

        public void Redraw()
        {
            Invalidate();
        }

        public void ZoomLimits()
        {
            Invalidate();
        }

        /// <summary>
        /// The object under the point that the filter lets through; nothing is drawn here, so none.
        /// </summary>
        public ModelObject Select(int x, int y, SelectionFilter filter) => null;

        /// <summary>
        /// The model point under a point of the control (the stand-in maps them one to one).
        /// </summary>
        public Drawing.Point GetModelPoint(System.Drawing.Point point) => new Drawing.Point(point.X, point.Y);

        // The Windows Forms mouse events are passed on as the control's own, with the model point.
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseDown(e);
            MouseDown?.Invoke(this, CreateEventArgs(e));
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseUp(e);
            MouseUp?.Invoke(this, CreateEventArgs(e));
        }

        protected override void OnMouseDoubleClick(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            MouseDblClick?.Invoke(this, CreateEventArgs(e));
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            MouseMoved?.Invoke(this, CreateEventArgs(e));
        }

        private ControlEventArgs CreateEventArgs(System.Windows.Forms.MouseEventArgs e)
        {
            Drawing.Point point = GetModelPoint(e.Location);
            return new ControlEventArgs(e.X, e.Y, point.X, point.Y);
        }
    }
}

namespace SelroLiaCad.Controls
{
    /// <summary>
    /// Objects the user changed in the control.
    /// </summary>
    public class ControlObjectChangedEventArgs : EventArgs
    {
        public ControlObjectChangedEventArgs(IEnumerable<ModelObject> objects)
        {
            Objects = objects;
        }

        public IEnumerable<ModelObject> Objects { get; }
    }
}

namespace SelroLia.Drawing
{
    public class Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    public class Matrix
    {
    }
}
