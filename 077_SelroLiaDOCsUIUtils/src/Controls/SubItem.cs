using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using DevExpress.Xpf.Bars;


namespace SelroLia.DOCs.UI.Utils.Controls
{
	/// <summary>
	///     Элемент ленты, который содержит вложенные элементы ленты, отображаемые после выбора этого элемента ленты.
	/// </summary>
	public class SubItem : BarSubItem, IMenuItem
	{
		/// <summary>
		///     Свойство зависимости для <see cref="Caption" />.
		/// </summary>
		public static readonly DependencyProperty CaptionProperty;

		/// <summary>
		///     Свойство зависимости для <see cref="HintText" />.
		/// </summary>
		public static readonly DependencyProperty HintTextProperty;

		/// <summary>
		///     Свойство зависимости для <see cref="Icon" />.
		/// </summary>
		public static readonly DependencyProperty IconProperty;

		/// <summary>
		///     Свойство зависимости для <see cref="Image" />.
		/// </summary>
		public static readonly DependencyProperty ImageProperty;

		/// <summary>
		///     Выполняет инициализацию статических свойств.
		/// </summary>
		static SubItem()
		{
			// Caption is stored as a dependency property only to get a change callback; the value
			// actually shown and read back lives in Content.
			CaptionProperty = DependencyProperty.Register(
				nameof(Caption),
				typeof(string),
				typeof(SubItem),
				new FrameworkPropertyMetadata(
					(d, e) => ((SubItem)d).OnCaptionChanged(e.NewValue as string, e.OldValue as string)
				)
			);

			HintTextProperty = DependencyProperty.Register(
				nameof(HintText),
				typeof(string),
				typeof(SubItem),
				new FrameworkPropertyMetadata(
					(d, e) => ((SubItem)d).OnHintTextChanged(e.NewValue as string, e.OldValue as string)
				)
			);

			// Icon has no storage of its own. Each new value is converted into an IconShell and
			// written to Image, and the getter reads it back from there.
			IconProperty = DependencyProperty.Register(
				nameof(Icon),
				typeof(object),
				typeof(SubItem),
				new FrameworkPropertyMetadata(
					(d, e) => ((SubItem)d).OnImageChanged(e.NewValue)
				)
			);

			ImageProperty = DependencyProperty.Register(
				nameof(Image),
				typeof(IconShell),
				typeof(SubItem)
			);

			// Maps SubItem to SubItemLink so that links created for this item are of the derived
			// link type. This runs once, in the static constructor.
			BarManagerExtension.Register<SubItem, SubItemLink>();
		}

		/// <summary>
		///     Вызывает событие <see cref="BaseBarItem.ItemLinkAdded" /> при добавлении элемента ленты в
		///     <see cref="BaseBar.ItemLinks" />.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			// Runs before the base initialization, so the extension sees the item before links and
			// templates react to OnInitialized.
			BarManagerExtension.Initialize(this, true);

			base.OnInitialized(e);
		}


		#region Свойства

		/// <summary>
		///     Определяет наименование элемента.
		/// </summary>
		public string Caption
		{
			// The getter reads Content, not CaptionProperty. If Content is changed directly, that
			// new value is what Caption returns.
			get => Content as string;
			set => SetValue(CaptionProperty, value);
		}

		/// <summary>
		///     Определяет текст подсказки элемента.
		/// </summary>
		public string HintText
		{
			// As with Caption, the value returned is Hint, the target of OnHintTextChanged.
			get => Hint as string;
			set => SetValue(HintTextProperty, value);
		}

		/// <summary>
		///     Определяет значок. Глифом может являться: ресурс, графический объект, произвольный объект.
		/// </summary>
		public object Icon
		{
			get => Image?.Icon;
			set => SetValue(IconProperty, value);
		}

		/// <summary>
		///     Определяет значок с поддержкой расширенных режимов отображения и остальными свойствами для управления поведением
		///     значка.
		/// </summary>
		public IconShell Image
		{
			get => (IconShell)GetValue(ImageProperty);
			set => SetValue(ImageProperty, value);
		}

		#endregion


		#region Обработчики событий

		/// <summary>
		///     Вызывается при изменении свойства <see cref="Caption" />.
		/// </summary>
		/// <param name="newValue">Новое значение свойства.</param>
		/// <param name="oldValue">Старое значение свойства.</param>
		private void OnCaptionChanged(string newValue, string oldValue)
		{
			// Equal strings end here, so the tooltip is not rebuilt for an assignment that changes
			// nothing.
			if (newValue == oldValue)
				return;

			Content = newValue;
			BarManagerExtension.UpdateToolTip(this, false);
		}

		/// <summary>
		///     Вызывается при изменении свойства <see cref="HintText" />.
		/// </summary>
		/// <param name="newValue">Новое значение свойства.</param>
		/// <param name="oldValue">Старое значение свойства.</param>
		private void OnHintTextChanged(string newValue, string oldValue)
		{
			if (newValue == oldValue)
				return;

			Hint = newValue;
			BarManagerExtension.UpdateToolTip(this, false);
		}

		/// <summary>
		///     Вызывается при изменении свойства <see cref="Icon" />.
		/// </summary>
		/// <param name="image">Значок.</param>
		private void OnImageChanged(object image)
		{
			// Image is rebuilt on every change, with no equality check. A null icon still goes
			// through IconStorage.Get.
			Image = IconStorage.Get(image, null);
			BarManagerExtension.UpdateToolTip(this, false);
		}

		/// <summary>
		///     Вызывается при изменении свойства <see cref="BaseBarItem.Glyph" />.
		/// </summary>
		/// <param name="oldValue">Старое значение свойства.</param>
		/// <param name="newValue">Новое значение свойства.</param>
		protected override void OnGlyphChanged(ImageSource oldValue, ImageSource newValue)
		{
			base.OnGlyphChanged(oldValue, newValue);
			// A glyph assigned directly through the base Glyph property is routed into Image too,
			// so Icon and the tooltip show it.
			OnImageChanged(Glyph);
		}

		#endregion


		#region Методы

		/// <summary>
		///     Добавляет в подменю элемент, содержащий ссылку на указанный элемент.
		/// </summary>
		/// <param name="subBarItem">Элемент, на который будет создана ссылка.</param>
		/// <param name="index">Индекс ссылки на элемент.</param>
		/// <returns>Ссылка на элемент.</returns>
		public BarItemLink AddSubItem(BarItem subBarItem, int index = -1)
		{
			return AddSubItem(subBarItem, out _, index);
		}

		/// <summary>
		///     Добавляет в подменю элемент, содержащий ссылку на указанный элемент.
		/// </summary>
		/// <param name="subBarItem">Элемент, на который будет создана ссылка.</param>
		/// <param name="barItemLink">Новая ссылка.</param>
		/// <param name="index">Индекс ссылки на элемент.</param>
		/// <returns>Ссылка на элемент.</returns>
		public BarItemLink AddSubItem(BarItem subBarItem, out BarItemLink barItemLink, int index = -1)
		{
			if (subBarItem == null)
				throw new ArgumentNullException(nameof(subBarItem));

			// Sub-items show no screen tip of their own inside the drop-down.
			subBarItem.ShowScreenTip = false;

			// All sub-links go into a single BarLinkContainerItem, created on first use, not
			// straight into ItemLinks.
			BarLinkContainerItem container = GetOrAddContainerItem();
			barItemLink = subBarItem.CreateLink();

			// Any negative index appends. An index past the end is passed to Insert unchanged.
			if (index >= 0)
				container.ItemLinks.Insert(index, barItemLink);
			else
				container.ItemLinks.Add(barItemLink);

			return barItemLink;
		}

		/// <summary>
		///     Добавляет в подменю элемент, содержащий ссылку на разделитель подменю.
		/// </summary>
		public BarItemLinkSeparator AddSubSeparatorLink(BarItemAlignment alignment = default)
		{
			BarLinkContainerItem container = GetOrAddContainerItem();
			var separator = new BarItemLinkSeparator
			{
				Alignment = alignment
			};

			container.ItemLinks.Add(separator);

			return separator;
		}

		/// <summary>
		///     Добавляет в подменю элемент, содержащий ссылку на указанный элемент.
		/// </summary>
		/// <param name="subBarItems">Элементы, на которые будет создана ссылка.</param>
		public BarItemLink[] AddSubItems(params BarItem[] subBarItems)
		{
			if (subBarItems == null)
				throw new ArgumentNullException(nameof(subBarItems));

			return subBarItems.Select(subBarItem => AddSubItem(subBarItem)).ToArray();
		}

		/// <summary>
		///     Возвращает существующий в подменю элемент ленты, а если он не существует, возвращает <c>null</c>.
		/// </summary>
		/// <returns>Подменю.</returns>
		public BarLinkContainerItem GetContainerItem()
		{
			// Only the first container link counts. The one made by GetOrAddContainerItem is the
			// one found on later calls.
			BarLinkContainerItemLink containerLink = ItemLinks.OfType<BarLinkContainerItemLink>().FirstOrDefault();
			return (BarLinkContainerItem)containerLink?.Item;
		}

		/// <summary>
		///     Возвращает существующий в подменю элемент ленты, а если он не существует, создает его и возвращает.
		/// </summary>
		/// <returns>Подменю.</returns>
		public BarLinkContainerItem GetOrAddContainerItem()
		{
			BarLinkContainerItem container = GetContainerItem();

			if (container == null)
			{
				container = new BarLinkContainerItem();
				// Adding to Items also produces the container link in ItemLinks that
				// GetContainerItem looks for next time.
				Items.Add(container);
			}

			return container;
		}

		#endregion
	}
}
