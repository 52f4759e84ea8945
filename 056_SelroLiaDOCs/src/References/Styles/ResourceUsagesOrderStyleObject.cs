/*
 * Style object that exposes a line color, stored as a packed integer, and a line thickness, both
 * read from its parameters.
 */
using System.Drawing;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.References.Styles
{
	/// <summary>
	/// Класс объекта "Настройка отображения порядка расположения связей с использованиями ресурса"
	/// </summary>
	public class ResourceUsagesOrderStyleObject : StyleReferenceObject
	{
		/// <summary>
		/// Treats the stored integer as ARGB with alpha in the top byte, so -1 gives opaque white.
		/// The type name is fully qualified because the Color property shadows it.
		/// </summary>
		public Color GetColor()
		{
			return System.Drawing.Color.FromArgb( Color.Value );
		}

		internal ResourceUsagesOrderStyleObject( StylesReference reference ) : base( reference )
		{
		}

		public Int32Parameter Color
		{
			get { return (Int32Parameter)this[FieldKeys.LineColor]; }
		}

		public DoubleParameter Thickness
		{
			get { return (DoubleParameter)this[FieldKeys.Thickness]; }
		}
	}
}
