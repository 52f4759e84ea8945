/*
 * A workflow activity that removes all elements from the collection passed in Values.
 * CacheMetadata requires the argument to be bound when the workflow is validated. At run time, a
 * null collection becomes an ArgumentNullException, which is wrapped in an ActivityException like
 * any other failure.
 */
using System;
using System.Activities;

using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes.Toolbox.Groups;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Resources.Extensions;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Resources.Icons;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	/// <summary>
	/// Очищает коллекцию
	/// </summary>
	[ActivityItem("ec1574b7-2c84-4c4f-a581-9d1513d674a8", Group = ToolboxGroup.Collection, NameRes = nameof(Texts.ClearCollectionText), DescriptionRes = nameof(Texts.ClearCollectionDescriptionText), IconFileName = "MCollectionClear.ico", IconSize = IconSize.Size32)]
	public sealed class ClearCollectionActivity<T> : CodeActivity
    {
		/// <summary>
		/// Название данного действия
		/// </summary>
		public static readonly string Name = Texts.ClearCollectionText;

        public ClearCollectionActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// Коллекция, которую необходимо очистить
		/// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public InArgument<System.Collections.Generic.ICollection<T>> Values { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			metadata.VerifyArgument(Values, Texts.ValuesText);

			base.CacheMetadata(metadata);
		}

		protected override void Execute(CodeActivityContext context)
		{
			try
			{
				// Binding is checked at validation, but the bound expression can still yield null
				// at run time, hence this check.
				var values = Values.Get(context) ?? throw new ArgumentNullException("Values");
				// Clear is delegated to the collection itself, so a read-only collection's own
				// exception is what surfaces.
				values.Clear();
			}
			catch (Exception e)
			{
				throw new ActivityException(this, e);
			}
		}
	}
}
