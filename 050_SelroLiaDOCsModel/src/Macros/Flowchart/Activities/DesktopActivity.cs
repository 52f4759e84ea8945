/*
 * Workflow activity that applies one desktop action to reference objects read from a variable and
 * returns the affected objects. The actions are check out, check in, undo check-out, restore and
 * clear recycle bin. CacheMetadata checks the Object variable and requires Action to be a literal
 * naming a DesktopActionType member. Execute keeps only objects whose parameter group supports the
 * desktop. Each handled action first tests every object and throws with the full list of rejected
 * ones before changing anything. It then calls the matching static Desktop method and stores the
 * outcome in Result, and all exceptions are wrapped in ActivityException.
 */
using System;

using System.Activities;

using System.Activities.Expressions;

using System.Collections.Generic;

using System.ComponentModel;


using System.Linq;

using SelroLia.DOCs.Model.Desktop;

using SelroLia.DOCs.Model.Macros.Flowchart.Classes;

using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;

using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;

using SelroLia.DOCs.Model.References;


using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;



namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    public sealed class DesktopActivity : NativeActivity<object>, IActionActivity
    {
        public static readonly string Name = Strings.Texts.HistoryText;



        public DesktopActivity()
        {
            DisplayName = Name;

            // The default is a literal false, so callbacks on check-in are off unless the argument
            // is replaced.
            ExecuteCallback = new InArgument<bool>(false);

            Constraints.AddAction(this);
        }



        [Browsable(false)]
        [DefaultValue(null)]
        [VariableExpression]
        public InArgument<string> Object
        {
            get;
            set;
        }

        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<string> Action
        {
            get;
            set;
        }

        [DefaultValue(null)]
        public InArgument<string> Comment
        {
            get;
            set;
        }

        [DefaultValue(false)]
        public InArgument<bool> ExecuteCallback
        {
            get;
            set;
        }



        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.VerifyAccessorVariable(Object, DefaultSupportedType.ReferenceObject, null, true);

            DesktopActionType actionType;

            // The action is read straight from the literal expression at design time, and text
            // that does not parse adds a validation error under the Action label.
            if (!Enum.TryParse(((Literal<string>)Action.Expression).Value, out actionType))
            {
                metadata.AddValidationArgumentError(Strings.Texts.ActionText);
            }

            base.CacheMetadata(metadata);
        }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                // Objects whose parameter group does not support the desktop are dropped quietly
                // here rather than being reported as errors.
                DesktopObject[] desktopObjectsToHandle = ActivityDataHelper
                    
                    .GetReferenceObjectValues(context, Object, true)
                    
                    .Where(obj => obj.Reference.ParameterGroup.SupportsDesktop).ToArray();

                DesktopActionType actionType;

                if (!Enum.TryParse(Action.Get(context), out actionType))
                {
                    throw new ArgumentNullException(nameof(actionType));
                }

                // A missing comment becomes an empty string before it is passed to CheckIn and
                // Restore.
                string comment = Comment.Get(context) ?? string.Empty;

                bool executeCallback = ExecuteCallback.Get(context);
                
                var macroContext = context.GetMacroContext();

                object result = null;

                // A value that parses but matches no case, such as the numeric string "99", falls
                // through and leaves Result set to null.
                switch (actionType)
                {
                    case DesktopActionType.CheckOut:

                        // The check is all-or-nothing: if one of three objects cannot be checked
                        // out, the exception lists it and none are checked out.
                        var objectsCanNotCheckOut = desktopObjectsToHandle.Where(d => !d.CanCheckOut)
                            .ToList();

                        if (objectsCanNotCheckOut.Any())
                        {
                            throw new CanNotCheckOutException(objectsCanNotCheckOut);
                        }

                        var checkedOutObjects = new List<DesktopObject>();
                        // Non-deleted and deleted objects go through two separate CheckOut calls
                        // that differ only in the boolean flag, and the two results are combined.
                        checkedOutObjects.AddRange(Desktop.Desktop.CheckOut(desktopObjectsToHandle.Where(d => d.CanCheckOut && !d.IsDeleted), false));
                        checkedOutObjects.AddRange(Desktop.Desktop.CheckOut(desktopObjectsToHandle.Where(d => d.CanCheckOut && d.IsDeleted), true));

                        // Only returned items that are ReferenceObject instances are wrapped into
                        // macro objects.
                        result = macroContext.CreateObjects(checkedOutObjects.OfType<ReferenceObject>());
                        break;

                    case DesktopActionType.CheckIn:

                        var objectsCanNotCheckIn = desktopObjectsToHandle.Where(d => !d.CanCheckIn)
                            .ToList();

                        if (objectsCanNotCheckIn.Any())
                        {
                            throw new CanNotCheckInException(objectsCanNotCheckIn);
                        }

                        result = macroContext.CreateObjects(Desktop.Desktop.CheckIn(desktopObjectsToHandle, comment, executeCallback).OfType<ReferenceObject>());
                        break;

                    case DesktopActionType.UndoCheckOut:
                        var objectsToCancelWorkingCopyCommit = desktopObjectsToHandle.Where(d => !d.CanUndoCheckOut)
                            .ToList();

                        if (objectsToCancelWorkingCopyCommit.Any())
                        {
                            throw new CanNotUndoCheckOutException(objectsToCancelWorkingCopyCommit);
                        }

                        result = macroContext.CreateObjects(Desktop.Desktop.UndoCheckOut(desktopObjectsToHandle).OfType<ReferenceObject>());
                        break;

                    case DesktopActionType.Restore:

                        // Restore accepts only deleted objects, so a single object that is not
                        // deleted rejects the whole batch.
                        var objectsCanNotRestore = desktopObjectsToHandle.Where(d => !d.IsDeleted).ToList();

                        if (objectsCanNotRestore.Any())
                        {
                            throw new CanNotRestoreException(objectsCanNotRestore);
                        }

                        // The comment is passed along with fixed literal arguments.
                        result = macroContext.CreateObjects(Desktop.Desktop.Restore(desktopObjectsToHandle, comment, false, 500, true).OfType<ReferenceObject>());
                        break;

                    case DesktopActionType.ClearRecycleBin:

                        // Clearing the recycle bin also requires every object to be deleted, and
                        // the error message lists the offending objects one per line.
                        var objectsToClearRecycleBin = desktopObjectsToHandle.Where(d => !d.IsDeleted).ToList();

                        if (objectsToClearRecycleBin.Any())
                        {
                            throw new Model.Diagnostics.ModelException(
                                string.Format(Strings.Messages.CantClearRecycleBinObjectsMessage,
                                    string.Join("\n", objectsToClearRecycleBin)));
                        }

                        // This return value is stored as it comes, without being wrapped by
                        // CreateObjects like the other actions.
                        result = Desktop.Desktop.ClearRecycleBin(desktopObjectsToHandle.ToList(), 500);
                        break;
                }

                Result.Set(context, result);
            }
            catch (Exception exception)
            {
                // Even the specific Cannot… exceptions thrown above reach the workflow only inside
                // this wrapper.
                throw new ActivityException(this, exception);
            }
        }
    }
}
