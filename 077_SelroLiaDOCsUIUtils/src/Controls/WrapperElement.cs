/*
 * Hosts a WPF UIElement inside a Windows Forms control that fills its parent. Each bounds change
 * is wrapped in SuspendDrawing and ResumeDrawing, which send WM_SETREDRAW to turn window redrawing
 * off during the resize and back on afterwards.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace SelroLia.DOCs.UI.Utils.Controls
{
	public class WrapperElement : ElementHost
	{
		public WrapperElement()
		{
			Dock = DockStyle.Fill;
			Location = new System.Drawing.Point(0, 0);
			TabIndex = 0;
		}

		public WrapperElement(UIElement control):this()
		{
			Control = control;
		}

		public UIElement Control
		{
			get => Child;
			set => Child = value;
		}

		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			SuspendDrawing();
			base.SetBoundsCore(x, y, width, height, specified);
			ResumeDrawing();
		}


		#region Скрытие каждого элемента при перерисовке

		private const int WM_SETREDRAW = 0x0B;

		[DllImport("user32", CharSet = CharSet.Auto)]
		private static extern System.IntPtr SendMessage(System.IntPtr hWnd,
			int msg, int wParam, System.IntPtr lParam);

		/// <summary>
		/// Nesting depth: only the first suspend turns redraw off, and only the resume that brings
		/// the count back to zero turns it on again; e.g. two suspends then one resume leave redraw
		/// off.
		/// </summary>
		private int _drawStopCount;

		protected void SuspendDrawing()
		{
			if (_drawStopCount == 0)
				WrapperElement.SendMessage(Handle, WrapperElement.WM_SETREDRAW, 0, System.IntPtr.Zero);
			_drawStopCount++;
		}

		protected void ResumeDrawing()
		{
			_drawStopCount--;
			if (_drawStopCount == 0)
			{
				Visible = false;
				WrapperElement.SendMessage(Handle, WrapperElement.WM_SETREDRAW, 1, System.IntPtr.Zero);
				Visible = true;
			}
		}

		#endregion
	}
}
