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
	/// Добавляет элемент в коллекцию
	/// </summary>
	[ActivityItem("b9ff30a7-287e-4e78-8996-2354e0c563f1", Group = ToolboxGroup.Collection, NameRes = nameof(Texts.AddToCollectionText), DescriptionRes = nameof(Texts.AddToCollectionDescriptionText), IconFileName = "MAddTo.ico", IconSize = IconSize.Size32)]
	[CustomTransitionSelector(CustomTransitionSelectorType.CustomState)]
	public sealed class AddToCollectionActivity<T> : CodeActivity
	{
		/// <summary>
		/// Название данного действия
		/// </summary>
		public static readonly string Name = Texts.AddToCollectionText;

		public AddToCollectionActivity()
		{
			DisplayName = Name;

			IsInsert = new InArgument<bool>(false);
		}

		/// <summary>
		/// Коллекция, в которую необходимо добавить элементы
		/// </summary>
        [System.ComponentModel.DefaultValue(null)]
		public InArgument<ICollection<T>> Values { get; set; }

        /// <summary>
        /// Элемент, который необходимо добавить в коллекцию
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public InArgument<T> Item { get; set; }

        /// <summary>
        /// Режим вставки элемента. Если выбран, то элемент в коллекции будет вставлен в заданом месте.
        /// В противном случае элемент будет добавлен в конец коллекции.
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
			metadata.VerifyArgument(Item, Texts.ElementText);

			// Index is validated only when IsInsert is a literal true at design time.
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
				// A null item is allowed and is added like any other value.
				var item = Item.Get(context);

				if (values is IList<T> list)
				{
					if (IsInsert.Get(context))
					{
						var index = Index.Get(context);
						// For an index at or past Count, or for a non-list collection, the item is
						// appended instead of inserted. A negative index reaches Insert and fails
						// there.
						if (index < values.Count)
						{
							list.Insert(index, item);
							return;
						}
					}
				}

				values.Add(item);
			}
			catch (Exception e)
			{
				throw new ActivityException(this, e);
			}
		}
	}
}
