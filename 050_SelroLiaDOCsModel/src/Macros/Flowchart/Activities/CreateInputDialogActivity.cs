/*
 * Flowchart activity that creates a new input dialog with a caption and returns it as its result.
 * Before returning, it runs each field child activity against the dialog in order. Execute builds
 * the dialog through the macro context, gives it to every FieldInputDialog child and schedules the
 * first. InternalExecute steps through the list using an index hint, and after the last child it
 * sets Result to that child's dialog. With no fields, the dialog is returned immediately.
 */
using System;
using System.Activities;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    /// <summary>
    /// Создание окно ввода.
    /// </summary>
    public sealed class CreateInputDialogActivity : NativeActivity<object>
    {
        /// <summary>
        /// Backing list for Fields; the getter creates it on first read.
        /// </summary>
        private Collection<Activity> _fields;

        /// <summary>
        /// Index of the child expected to finish next. It is checked against the completed activity
        /// before use.
        /// </summary>
        private readonly Variable<int> _lastIndexHint;

        /// <summary>
        /// Completion delegate set once in the constructor and reused for every child.
        /// </summary>
        private readonly CompletionCallback OnChildComplete;

        /// <summary>
        /// Имя.
        /// </summary>
        public static readonly string Name = Texts.CreateInputDialogText;

        public CreateInputDialogActivity()
        {
            DisplayName = Name;
            _lastIndexHint = new Variable<int>();
            OnChildComplete = InternalExecute;
        }

        #region Arguments

        [DefaultValue(null)]
        public InArgument<string> Caption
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
            metadata.SetChildrenCollection(Fields);
            metadata.AddImplementationVariable(_lastIndexHint);

            base.CacheMetadata(metadata);
        }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                // A null caption becomes an empty string before the dialog is created.
                var caption = Caption.Get(context) ?? string.Empty;
                var inputDialog = context.GetMacroContext().CreateInputDialog(caption);

                // The backing field is tested rather than Fields, so a list that was never created
                // counts as empty. In that case the new dialog becomes the result without any
                // child being scheduled.
                if (_fields.IsNullOrEmpty())
                {
                    Result.Set(context, inputDialog);
                    return;
                }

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
            // The hint starts at 0, matching the first child scheduled in Execute.
            var finishedChildIndex = _lastIndexHint.Get(context);

            // If the hint is out of range or names another activity, the index is looked up by
            // reference in Fields.
            if (finishedChildIndex >= Fields.Count || !ReferenceEquals(Fields[finishedChildIndex], completedInstance.Activity))
            {
                //Our hint may have been wrong, fetch the known index for the completed Activity
                finishedChildIndex = Fields.IndexOf(completedInstance.Activity);
            }

            //If we're done with the last child, we're done
            var nextChildIndex = finishedChildIndex + 1;

            // For example, with two fields, completion of index 1 gives 2 == Count. That child's
            // InputDialog, the one assigned in Execute, becomes the result.
            if (nextChildIndex == Fields.Count)
            {
                var field = (FieldInputDialog)Fields[finishedChildIndex];
                Result.Set(context, field.InputDialog);
                return;
            }

            // Moves the hint to the child about to run.
            _lastIndexHint.Set(context, nextChildIndex);

            //Schedule next one
            var next = Fields[nextChildIndex];
            context.ScheduleActivity(next, OnChildComplete);
        }

        #endregion
    }
}
