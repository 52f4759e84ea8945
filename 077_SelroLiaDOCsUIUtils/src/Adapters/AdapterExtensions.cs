/*
 * Translates drag-and-drop values between WPF and the application's own enums, one flag at a time,
 * so the rest of the code can work with InsertAction and KeyModifiers instead of WPF types.
 * ToCommon and ToWindow map the Copy, Move and Link flags in opposite directions, and any other
 * flag on either side is dropped.
 */
using System.Windows;

using SelroLia.DOCs.IoC.Infrastructure.Enums.DragDrop;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Inputs;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI.Events;

namespace SelroLia.DOCs.UI.Utils.Adapters
{
    public static class AdapterExtensions
    {
        /// <summary>
        /// Each flag is tested on its own and OR-ed in, so combinations survive: Copy|Move becomes
        /// InsertAction.Copy|InsertAction.Move, while a flag such as Scroll has no counterpart and
        /// is lost.
        /// </summary>
        public static InsertAction ToCommon(this DragDropEffects insertAction)
        {
            InsertAction action = InsertAction.None;

            if (insertAction.HasFlag(DragDropEffects.Copy))
                action |= InsertAction.Copy;

            if (insertAction.HasFlag(DragDropEffects.Move))
                action |= InsertAction.Move;

            if (insertAction.HasFlag(DragDropEffects.Link))
                action |= InsertAction.Link;

            return action;
        }

        public static DragDropEffects ToWindow(this InsertAction insertAction)
        {
            DragDropEffects effects = DragDropEffects.None;

            if (insertAction.HasFlag(InsertAction.Copy))
                effects |= DragDropEffects.Copy;

            if (insertAction.HasFlag(InsertAction.Move))
                effects |= DragDropEffects.Move;

            if (insertAction.HasFlag(InsertAction.Link))
                effects |= DragDropEffects.Link;

            return effects;
        }

        /// <summary>
        /// Only Alt, Control and Shift are carried over; mouse-button states in DragDropKeyStates
        /// are ignored.
        /// </summary>
        public static KeyModifiers ToCommon(this DragDropKeyStates keyStates)
        {
            KeyModifiers keyModifiers = KeyModifiers.None;
            
            if (keyStates.HasFlag(DragDropKeyStates.AltKey))
                keyModifiers |= KeyModifiers.Alt;

            if (keyStates.HasFlag(DragDropKeyStates.ControlKey))
                keyModifiers |= KeyModifiers.Ctrl;

            if (keyStates.HasFlag(DragDropKeyStates.ShiftKey))
                keyModifiers |= KeyModifiers.Shift;
            
            return keyModifiers;
        }
    }
}
