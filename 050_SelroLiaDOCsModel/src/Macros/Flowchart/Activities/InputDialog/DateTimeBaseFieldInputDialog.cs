/*
 * Shared base for date, time and date-time dialog fields that supplies a DateTime default value
 * argument; the constructor presets it to default(DateTime), which is DateTime.MinValue.
 */
using System;
using System.Activities;
using System.ComponentModel;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

public abstract class DateTimeBaseFieldInputDialog : ValueFieldInputDialog
{
   public DateTimeBaseFieldInputDialog() : base()
   {
      DefaultValue = new InArgument<DateTime>(default(DateTime));
   }

   [DefaultValue(null)]
   public InArgument<DateTime> DefaultValue { get; set; }
}
