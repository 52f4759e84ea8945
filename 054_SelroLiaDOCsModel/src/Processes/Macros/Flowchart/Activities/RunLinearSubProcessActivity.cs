/*
 * Starts a linear sub-process from the event context and returns what RunLinearSubprocess yields.
 * The Prototype argument holds a text reference. ExpressionHelper.ParsePrototype resolves it
 * against the procedures reference catalog of the event's connection. The parsed object, cast to a
 * linear procedure reference, is handed to RunLinearSubprocess. Without an event context, the
 * activity returns false instead.
 */
using System.Activities;
using System.ComponentModel;
using System.Linq.Expressions;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros.Flowchart;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Processes.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class RunLinearSubProcessActivity : CodeActivity<object>, IPrototypeActivity
    {
        #region Свойства (общие)
        public static readonly string Name = Texts.RunLinearSubrocessText;

        public RunLinearSubProcessActivity()
        {
            DisplayName = Name;
            // AddPrototype is called on this instance's Constraints collection in the constructor,
            // so the constraint is in place for every instance before validation.
            Constraints.AddPrototype(this);
        }

        #endregion Свойства (общие)

        #region Свойства (Параметры)
        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<string> Prototype { get; set; }

        #endregion Свойства (Параметры)

        #region Методы (переопределение)
        protected override object Execute(CodeActivityContext context)
        {
            var eventContext = context.GetEventContext();

            if (eventContext == null)
            {
                // With no event context, a boxed false becomes the Result and no sub-process is
                // started.
                return false;
            }
            var catalog = eventContext.Connection.ReferenceCatalog.Find(SystemParameterGroups.Procedures);
            // The as cast yields null when the parsed object is not a
            // LinearBusinessProcedureReferenceObject, and that null is what RunLinearSubprocess
            // receives.
            var prototype = ExpressionHelper.ParsePrototype(Prototype.Get(context), catalog) as LinearBusinessProcedureReferenceObject;
            return eventContext.RunLinearSubprocess(prototype);
        }

        #endregion Методы (переопределение)
    }
}
