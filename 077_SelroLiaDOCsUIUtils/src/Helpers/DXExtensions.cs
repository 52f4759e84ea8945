/*
 * Writes pending edits from the focused control back to their bound sources, then commits any
 * DevExpress in-place editors that contain it. Commit takes the element with logical focus in
 * owner's focus scope, or keyboard focus if there is none. It updates the bindings first and then
 * commits the editors.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using SelroLia.DOCs.Common;


namespace SelroLia.DOCs.UI.Utils.Helpers
{
    public static class DXExtensions
    {
        public static void Commit(FrameworkElement owner)
        {
            var element = FocusManager.GetFocusedElement(owner) as UIElement ?? Keyboard.FocusedElement as UIElement;
            if (element == null)
            {
                return;
            }

            UpdateBindings(element);
            CommitCellEditor(element as FrameworkElement);
        }

        private static void UpdateBindings(DependencyObject element)
        {
            if (element == null)
            {
                return;
            }

            ReadOnlyCollection<BindingExpressionBase> expressions = null;
            try
            {
                // This returns the element's binding expressions whose target values have not yet
                // reached the source. Any exception is swallowed and leaves expressions null.
                expressions = BindingOperations.GetSourceUpdatingBindings(element);
            }
            catch
            {
            }

            if (expressions.IsNullOrEmpty())
            {
                var frameworkElement = element as FrameworkElement;
                if (frameworkElement != null)
                {
                    // With nothing to push, focus moves straight to another element and then comes
                    // back. The element loses and regains focus, so bindings that update on
                    // LostFocus write their value.
                    FrameworkManager.AutoMoveFocus(element as FrameworkElement, false);
                    frameworkElement.Focus();
                }
                return;
            }

            foreach (var expression in expressions)
            {
                expression.UpdateSource();
            }
        }
        
        public static void CommitCellEditor(FrameworkElement element)
        {
            while (element != null)
            {
                var editor = element as InplaceEditorBase;
                if (editor != null)
                {
                    editor.CommitEditor();

                    var cellEditor = editor as CellEditorBase;
                    if (cellEditor != null && cellEditor.IsFocusedCell)
                    {
                        break;
                    }
                }

                // TemplatedParent is preferred so the climb leaves a control template for the
                // control that owns it. Every editor found is committed, and the walk stops after
                // one that is the focused grid cell.
                element = (element.TemplatedParent ?? VisualTreeHelper.GetParent(element)) as FrameworkElement;
            }
        }
    }
}
