namespace SelroLia.DOCs.Model.FilePreview.CADService
{
    /// <summary>
    /// TIFF compression choices with fixed values, with Default at 0.
    /// </summary>
    public enum TiffCompressOption
	{
		Default = 0,
		None = 1,
		Ccitt3 = 2,
		Ccitt4 = 3,
		Lzw = 4,
		Rle = 5,
		Zip = 6,
	}
}
