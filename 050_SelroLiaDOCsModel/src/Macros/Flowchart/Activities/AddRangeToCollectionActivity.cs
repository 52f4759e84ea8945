/*
 * A workflow activity that adds every element of the Items sequence to the Values collection. When
 * insert mode is on and the collection is an IList<T>, the elements go in at Index instead of at
 * the end. CacheMetadata checks the arguments when the workflow is validated. Execute reads them
 * at run time and wraps any failure in an ActivityException bound to this activity.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes.Toolbox;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Resources.Extensions;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Resources.Icons;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	/// <summary>
	/// Добавляет элементы в коллекцию
	/// </summary>
	[ActivityItem("4A5F7D47-F035-4353-8511-417AA8483BD4", Group = ToolboxGroup.Collection, NameRes = nameof(Texts.AddRangeToCollectionText), DescriptionRes = nameof(Texts.AddRangeToCollectionDescriptionText), IconFileName = "MAddRange.ico", IconSize = IconSize.Size32)]
	[CustomTransitionSelector(CustomTransitionSelectorType.CustomState)]
	public sealed class AddRangeToCollectionActivity<T> : CodeActivity
	{
		/// <summary>
		/// Название данного действия
		/// </summary>
		public static readonly string Name = Texts.AddRangeToCollectionText;

		public AddRangeToCollectionActivity()
		{
			DisplayName = Name;

			// IsInsert starts as a literal false, so the argument always exists even if the
			// designer never sets it. CacheMetadata and Execute both read it without a null check.
			IsInsert = new InArgument<bool>(false);
		}

		/// <summary>
		/// Коллекция, в которую необходимо добавить элементы
		/// </summary>
        [System.ComponentModel.DefaultValue(null)]
		public InArgument<ICollection<T>> Values { get; set; }

		/// <summary>
		/// Коллекция, добавляемых элементов
		/// </summary>
        [System.ComponentModel.DefaultValue(null)]
		public InArgument<IEnumerable<T>> Items { get; set; }

		/// <summary>
		/// Режим вставки элементов. Если выбран, то элементы в коллекции будут вставлены в заданом месте.
		/// В противном случае элементы будут добавлены в конец коллекции.
		/// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DefaultValue(false)]
		public InArgument<bool> IsInsert { get; set; }

		/// <summary>
		/// Позиция, начиная с которой вставляются элементы
		/// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DefaultValue(null)]
		public InArgument<int> Index { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			metadata.VerifyArgument(Values, Texts.ValuesText);
			metadata.VerifyArgument(Items, Texts.ElementsText);

			// Index is verified only when the IsInsert value read here is true, so an append-only
			// activity may leave Index unset.
			if (IsInsert.ToValue())
			{
				metadata.VerifyArgument(Index, Texts.NumberText);
			}

			base.CacheMetadata(metadata);
		}

		protected override void Execute(CodeActivityContext context)
		{
			try
			{
				var values = Values.Get(context) ?? throw new ArgumentNullException("Values");
				// Items is copied into a new List before anything changes. The source is therefore
				// enumerated once, even when it is the same collection as Values, and the Reverse
				// below leaves the caller's sequence untouched.
				var items = Items.Get(context)?.ToList() ?? throw new ArgumentNullException("Items");

                // Insertion needs IList<T>; any other ICollection<T> falls through to appending,
                // even in insert mode.
                if (values is IList<T> list)
				{
					if (IsInsert.Get(context))
					{
						var index = Index.Get(context);
                        // An index equal to or greater than Count makes the activity append
                        // instead of insert; a negative index reaches Insert unchanged.
                        if (index < values.Count)
						{
                            // Reversing first and then inserting each item at the same index keeps
                            // the original order. For example, inserting [a, b] at 1 into [x, y]
                            // gives [x, b, y] and then [x, a, b, y].
                            items.Reverse();
                            items.ForEach(i => list.Insert(index, i));
							return;
						}
					}
				}

                // Each item is added in order. An empty Items leaves the collection unchanged.
                items.ForEach(i => values.Add(i));
			}
			catch (Exception e)
			{
				throw new ActivityException(this, e);
			}
		}
	}
}
