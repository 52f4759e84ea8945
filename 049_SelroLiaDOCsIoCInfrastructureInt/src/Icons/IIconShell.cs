namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Icons
{
	public interface IIconShell
	{
		/// <summary>
		/// Возвращает растр с фиксированным размером, определяемых размерами лучшего подхода.
		/// </summary>
		/// <param name="size">Размер иконки в пикселях, рекомендуется использовать значения кратные 16: 16, 32, 64, 128.</param>
		/// <returns>Растр с фиксированным размером, определяемых размерами лучшего подхода как object.</returns>
		object GetImageSource(int size = 16);
		/// <summary>
		/// Fixed-size shortcuts for GetImageSource. Images are returned as object so the contract
		/// needs no UI toolkit types.
		/// </summary>
		object GetSmallImageSource();
		object GetMediumImageSource();
		object GetLargeImageSource();
		object GetExtraLargeImageSource();
		/// <summary>
		/// 16x16 - не масштабирует.
		/// </summary>
		object Small { get; }

		/// <summary>
		/// Size of the icon image, separate from the size requested from GetImageSource.
		/// </summary>
		double Width { get; }
		double Height { get; }
	}

}
