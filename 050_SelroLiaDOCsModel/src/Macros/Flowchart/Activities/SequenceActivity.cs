/*
 * Named sequence step for the flowchart designer; apart from setting its display name from the
 * localized sequence text, all its behaviour is inherited from SequenceActivityBase.
 */
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities;

public sealed class SequenceActivity : SequenceActivityBase
{
   //===================================================================================

   public static readonly string Name = Strings.SequenceText;

   //===================================================================================

   public SequenceActivity()
   {
      DisplayName = Name;
   }

   //===================================================================================
}
