/*
 * Workflow step that removes one element from a collection and returns a boxed bool. IsIndex
 * chooses whether removal is by position or by value. Validation requires Values, plus either
 * Index or Item according to the design-time IsIndex value.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities;

public sealed class RemoveFromCollectionActivity<T> : CodeActivity<object>
{
   //===================================================================================

   public static readonly string Name = Strings.RemoveFromCollectionText;

   //===================================================================================

   #region InArguments

   [DefaultValue(null)]
   public InArgument<ICollection<T>> Values { get; set; }

   [Browsable(false)]
   [DefaultValue(null)]
   public InArgument<T> Item { get; set; }

   [Browsable(false)]
   [DefaultValue(false)]
   public InArgument<bool> IsIndex { get; set; }

   [Browsable(false)]
   [DefaultValue(null)]
   public InArgument<int> Index { get; set; }

   #endregion

   //===================================================================================

   public RemoveFromCollectionActivity()
   {
      DisplayName = Name;

      // IsIndex starts false, so by default removal is by value.
      IsIndex = new InArgument<bool>(false);
   }

   //===================================================================================

   protected override void CacheMetadata(CodeActivityMetadata metadata)
   {
      metadata.VerifyArgument(Values, Strings.ValuesText);

      if (IsIndex.ToValue())
         metadata.VerifyArgument(Index, Strings.NumberText);
      else
         metadata.VerifyArgument(Item, Strings.ElementText);

      base.CacheMetadata(metadata);
   }

   protected override object Execute(CodeActivityContext context)
   {
      try
      {
         // A null collection raises ArgumentNullException, which the outer catch wraps into
         // ActivityException.
         var values = Values.Get(context) ?? throw new ArgumentNullException(nameof(Values));

         if (IsIndex.Get(context))
         {
            int index = Index.Get(context);

            // Any exception from RemoveAt, such as an index outside the list, is caught here and
            // turned into a false result instead of failing the workflow.
            try
            {
               // The index is zero-based, as IList.RemoveAt expects: removing index 1 from a, b, c
               // leaves a, c.
               if (values is IList<T> list)
                  list.RemoveAt(index);

               return true;
            }
            catch
            {
               return false;
            }
         }
         else
         {
            T item = Item.Get(context);

            // Remove reports whether a matching element was found, and an absent item yields
            // false. In the standard collections, only one occurrence of a duplicated item is
            // removed.
            bool result = values.Remove(item);

            return result;
         }
      }
      catch (Exception e)
      {
         throw new ActivityException(this, e);
      }
   }

   //===================================================================================
}
