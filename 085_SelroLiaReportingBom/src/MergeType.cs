using System;
using System.Text;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SelroLia.Reporting.Bom
{
	/// <summary>
	/// Holds how a column's values from several rows are merged into one value; Separator is used
	/// only by Join.
	/// </summary>
	public class MergeType
	{
		#region static members

		/// <summary>
		/// Создает значение типа MergeType без слияния
		/// </summary>
		public MergeType()
		{
			Kind = MergeKind.None;
			Separator = string.Empty;
		}

		#endregion

		#region public properties

		/// <summary>
		/// Возвращает или задает тип слияния 
		/// </summary>
		/// <value>Тип слияния</value>
		[XmlAttribute]
		[DefaultValue(MergeKind.None)]
		public MergeKind Kind { get; set; }

		/// <summary>
		/// Возвращает или задает разделитель для типа слияния Join
		/// </summary>
		/// <value>Разделитель</value>
		[XmlAttribute]
		[DefaultValue("")]
		public string Separator { get; set; }

		#endregion

		#region public methods

		/// <summary>
		/// Осуществляет общее слияние одного объекта значений с другим
		/// по выбранному типу (Kind)
		/// </summary>
		/// <param name="objects">Сливаемые значения</param>
		/// <returns>Результат слияния</returns>
		public object Merge(object[] objects)
		{
			// Summing and Multiplication return null for no values; an unknown Kind returns the
			// integer 0, not a string.
			switch (Kind)
			{
				case MergeKind.Ignore:
					// Ignore keeps the first value's text only; a null first element throws.
					return objects.Length == 0 ? string.Empty : objects[0].ToString();

				//Складывание
				case MergeKind.Summing:

					if (objects.Length == 0)
					{
						return null;
					}

					double sum = 0;

					foreach (object o in objects)
					{
						if (o != null)
						{
							double doubleVar = 0;

							// Values whose text does not parse as a double are skipped, so "2",
							// "x" and "3.5" sum to 5.5 when the current culture reads "." as the
							// decimal separator.
							if (double.TryParse(o.ToString(), out doubleVar))
							{
								sum += doubleVar;
							}
						}
					}

					return sum;

				//Умножение
				case MergeKind.Multiplication:
					{
						if (objects.Length == 0)
						{
							return null;
						}

						double d = Convert.ToDouble(objects[0]);

						for (var i = 1; i < objects.Length; i++)
						{
							double dd = Convert.ToDouble(objects[i]);
							d = (d * dd);
						}

						return d;
					}
					

				//Объединение через разделитель
				case MergeKind.Join:
					{
						StringBuilder builder = new StringBuilder();

						foreach (object o in objects)
						{
							// Checking the builder's length means a leading value that renders
							// empty gets no separator, so Separator is placed only after text has
							// been written.
							if (builder.Length != 0)
							{
								builder.Append(Separator);
							}

							builder.Append(o);
						}

						return builder.ToString();
					}
				default:
					return 0;
			}
		}

		#endregion
	}
}
