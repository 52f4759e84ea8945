using System;
using System.Collections.Generic;

namespace SelroLia.PdmFramework.Remarks
{
	/// <summary>
	/// Информация о запроса.
	/// </summary>
	public interface IRequestRemark
	{
		/// <summary>
		/// Текст запроса.
		/// </summary>
		String Text { get; }

		/// <summary>
		/// Автор запроса.
		/// </summary>
		String Author { get; }

		/// <summary>
		/// Замечания.
		/// </summary>
		ICollection<IPdfRemark> PdfRemarks { get; }

		/// <summary>
		/// CAD замечания.
		/// </summary>
		ICollection<ICadRemark> CadRemark { get; }

		/// <summary>
		/// Image замечания.
		/// </summary>
		ICollection<IImageRemark> ImageRemark { get; }
	}
}
