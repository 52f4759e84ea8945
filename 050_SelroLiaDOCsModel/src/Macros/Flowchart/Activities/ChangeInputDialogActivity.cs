/*
 * Flowchart activity that runs a list of field child activities, one after another, against an
 * input dialog taken from a macro variable. Execute reads the dialog and gives it to every child,
 * each of which must be a FieldInputDialog, then schedules the first child. InternalExecute is
 * registered as the completion callback: it works out which child finished and schedules the next
 * one, until the list ends. An implementation variable keeps the current index between callbacks.
 */
using System;
using System.Activities;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    /// <summary>
    /// Изменение окно ввода.
    /// </summary>
    public sealed class ChangeInputDialogActivity : NativeActivity
    {
        /// <summary>
        /// Backing list for Fields; the getter creates it on first read.
        /// </summary>
        private Collection<Activity> _fields;

        /// <summary>
        /// Index of the child expected to finish next. It is only a hint and is checked against the
        /// activity that actually completed.
        /// </summary>
        private readonly Variable<int> _lastIndexHint;

        /// <summary>
        /// Completion delegate set once in the constructor, so every child is scheduled with the
        /// same callback instance.
        /// </summary>
        private readonly CompletionCallback OnChildComplete;

        /// <summary>
        /// Имя.
        /// </summary>
        public static readonly string Name = Texts.ChangeInputDialogText;

        public ChangeInputDialogActivity()
        {
            DisplayName = Name;
            _lastIndexHint = new Variable<int>();
            OnChildComplete = InternalExecute;
        }

        #region Arguments

        [Browsable(false)]
        [DefaultValue(null)]
        [VariableExpression]
        public InArgument<string> InputDialog
        {
            get;
            set;
        }

        [Browsable(false)]
        [DefaultValue(null)]
        public Collection<Activity> Fields
        {
            get { return _fields ?? (_fields = new Collection<Activity>()); }
            set { _fields = value; }
        }

        #endregion

        #region Code

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.VerifyAccessorVariable(InputDialog, DefaultSupportedType.InputDialog);
            // Fields is declared as the children collection and the hint as an implementation
            // variable. The runtime needs both declarations before children can be scheduled or
            // the variable read and set.
            metadata.SetChildrenCollection(Fields);
            metadata.AddImplementationVariable(_lastIndexHint);

            base.CacheMetadata(metadata);
        }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                // The as-cast yields null when the variable holds another type, and that null is
                // then given to every field.
                var inputDialog = context.GetVariableValue(InputDialog, true) as ObjectModel.InputDialog;

                // An empty field list completes the activity at once.
                if (!Fields.Any())
                    return;

                foreach (var activity in Fields)
                    ((FieldInputDialog)activity).InputDialog = inputDialog;

                var firstChild = Fields[0];
                context.ScheduleActivity(firstChild, OnChildComplete);
            }
            catch (Exception e)
            {
                throw new ActivityException(this, e);
            }
        }

        private void InternalExecute(NativeActivityContext context, ActivityInstance completedInstance)
        {
            // The hint starts at 0, so after the first child finishes it matches index 0.
            var finishedChildIndex = _lastIndexHint.Get(context);

            // If the hint is out of range or names another activity, the real position is found by
            // reference in Fields.
            if (finishedChildIndex >= Fields.Count || !ReferenceEquals(Fields[finishedChildIndex], completedInstance.Activity))
            {
                //Our hint may have been wrong, fetch the known index for the completed Activity
                finishedChildIndex = Fields.IndexOf(completedInstance.Activity);
            }

            //If we're done with the last child, we're done
            var nextChildIndex = finishedChildIndex + 1;

            // For example, with three fields, completion of index 2 gives 3 == Count and the
            // activity ends.
            if (nextChildIndex == Fields.Count)
                return;

            // Stores the index of the child about to run, so the next callback's hint points at
            // it.
            _lastIndexHint.Set(context, nextChildIndex);

            //Schedule next one
            var next = Fields[nextChildIndex];
            context.ScheduleActivity(next, OnChildComplete);
        }

        #endregion
    }
}
