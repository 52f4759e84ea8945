/*
 * Compares two DataRows by one column for sorting. It reads the column's text from each row and
 * cuts a window out of each value using a start rule and an end rule. It then compares the windows
 * literally, as numbers, or in the digit-aware order of CompareHelper.CompareMixed. Empty windows
 * are handled before the compare type and go first or last by EmptyRecordToBegin, whatever
 * Ascending says. The settings are XmlSerializer attributes, but the column itself is not
 * serialized; it is looked up from ColumnId through Group when first needed.
 */
using System;
using System.Text;
using System.Data;
using System.Xml.Serialization;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;

namespace SelroLia.Reporting.Bom
{
	/// <summary>
	/// Представляет команду сортировки в массиве подстановки
	/// </summary>
	public sealed class SortRule : IComparer<DataRow>
	{
		private BomColumn _column;

		[XmlIgnore]
		internal BomGroup Group { get; set; }

		/// <summary>
		/// These defaults must match the DefaultValue attributes. XmlSerializer omits a property
		/// whose value equals its DefaultValue, so on reading, the property keeps the value set
		/// here.
		/// </summary>
		public SortRule()
		{
			CompareFromKind = CompareFromKind.FromCharNumber;
			CompareToKind = CompareToKind.ToEndOfString;
			CompareType = CompareType.Mixed;
			CompareFromString = string.Empty;
			CompareToString = string.Empty;
			Ascending = true;
		}

		/// <summary>
		/// Возвращает или задает колонку для сортировки
		/// </summary>
		/// <value>Колонка результата</value>
		[XmlIgnore]
		public BomColumn Column
		{
			get
			{
				// The lookup result is cached in _column. While Group is unset the getter returns
				// null and tries again on the next call.
				if (_column == null && !string.IsNullOrEmpty(ColumnId))
				{
					_column = Group == null ? null : Group.Columns.FirstOrDefault(c => string.Compare(c.Guid, ColumnId) == 0);
				}

				return _column;
			}
			set
			{
				ColumnId = value == null ? string.Empty : value.Guid;
				_column = value;
			}
		}
		[XmlAttribute]
		[DefaultValue("")]
		public string ColumnId { get; set; }

		[XmlAttribute]
		[DefaultValue(CompareFromKind.FromCharNumber)]
		public CompareFromKind CompareFromKind { get; set; }

		[XmlAttribute]
		[DefaultValue(CompareToKind.ToEndOfString)]
		public CompareToKind CompareToKind { get; set; }

		[XmlAttribute]
		[DefaultValue(0)]
		public int CompareFromNumber { get; set; }

		[XmlAttribute]
		[DefaultValue(0)]
		public int CompareToNumber { get; set; }

		[XmlAttribute]
		[DefaultValue("")]
		public string CompareFromString { get; set; }

		[XmlAttribute]
		[DefaultValue("")]
		public string CompareToString { get; set; }

		[XmlAttribute]
		[DefaultValue(CompareType.Mixed)]
		public CompareType CompareType { get; set; }

		[XmlAttribute]
		[DefaultValue(true)]
		public bool Ascending { get; set; }

		[XmlAttribute]
		[DefaultValue(false)]
		public bool EmptyRecordToBegin { get; set; }

		#region IComparer<DataRow> Members
		public int Compare(DataRow x, DataRow y)
		{
			// Without a column, every pair of rows compares equal.
			if (Column == null)
			{
				return 0;
			}

			// Both values are read under the column name derived from x's table.
			string columnName = DataSetBomGenerator.GeneratorHelper.GetBomColumnName(Column, DataSetBomGenerator.GeneratorHelper.IsGroupDataTable(x.Table));
			string leftValue = x.GetString(columnName);
			string rightValue = y.GetString(columnName);

			int startCompareLeft = -1;
			int stopCompareLeft = 0;

			int startCompareRight = -1;
			int stopCompareRight = 0;

			switch (CompareFromKind)
			{
				//Сравнение начиная с начала строки на указанное число символов
				case CompareFromKind.FromCharNumber:
					startCompareLeft = startCompareRight = CompareFromNumber;
					break;

				//Сравнение начиная с конца строки на указанное число символов
				case CompareFromKind.FromEndCharNumber:
					// Counts back from the last character. For "ABCDE" with CompareFromNumber 1,
					// the start is 3, so the window begins at "D".
					startCompareLeft = leftValue.Length - 1 - CompareFromNumber;
					startCompareRight = rightValue.Length - 1 - CompareFromNumber;
					break;

				//Сравнение начиная с указанной подстроки
				case CompareFromKind.FromString:
					startCompareLeft = 0;
					// Runs CompareFromNumber + 1 times, so the window starts one past the first
					// character of that numbered match. For "a-b-c" with "-", the start is 2 for 0
					// and 4 for 1. A missing occurrence moves the start to the end and leaves an
					// empty window.
					for (int k = CompareFromNumber; k >= 0; k--)
					{
						startCompareLeft = leftValue.IndexOf(CompareFromString, startCompareLeft);

						if (startCompareLeft == -1)
						{
							startCompareLeft = leftValue.Length;
							break;
						}
						else
						{
							startCompareLeft++;
						}
					}

					startCompareRight = 0;
					for (int k = CompareFromNumber; k >= 0; k--)
					{
						startCompareRight = rightValue.IndexOf(CompareFromString, startCompareRight);

						if (startCompareRight == -1)
						{
							startCompareRight = rightValue.Length;
							break;
						}
						else
						{
							startCompareRight++;
						}
					}

					break;

				//Сравнение начиная с конца с указанной подстроки
				case CompareFromKind.FromEndString:
					startCompareLeft = leftValue.Length;
					for (int k = CompareFromNumber; k >= 0; k--)
					{
						// Searches backward from just before the previous hit and adds 1 only on
						// the last iteration. For "a-b-c" with "-", the start is 4 for 0 and 2 for
						// 1.
						startCompareLeft = startCompareLeft > 0 ? leftValue.LastIndexOf(CompareFromString, startCompareLeft - 1) : -1;

						if (startCompareLeft == -1)
						{
							startCompareLeft = leftValue.Length;
							break;
						}
						else if (k == 0)
						{
							startCompareLeft++;
						}
					}

					startCompareRight = rightValue.Length;

					for (int k = CompareFromNumber; k >= 0; k--)
					{
						startCompareRight = startCompareRight > 0 ? rightValue.LastIndexOf(CompareFromString, startCompareRight - 1) : -1;

						if (startCompareRight == -1)
						{
							startCompareRight = rightValue.Length;
							break;
						}
						else if (k == 0)
						{
							startCompareRight++;
						}
					}

					break;
			}

			// FromEndCharNumber past the start of a short value can be negative here; any
			// negative start is reset to 0.
			if (startCompareLeft < 0)
			{
				startCompareLeft = 0;
			}
			if (startCompareRight < 0)
			{
				startCompareRight = 0;
			}

			// A start at or past the end makes that side empty. When both sides are empty, the end
			// rule is skipped.
			bool isEmptyLeft = startCompareLeft >= leftValue.Length;
			bool isEmptyRight = startCompareRight >= rightValue.Length;
			if (!isEmptyLeft || !isEmptyRight)
			{
				//Конечная позиция сравнения
				switch (CompareToKind)
				{
					//Сравнение строк до последующих указанных знаков
					case CompareToKind.ToNumberOfChars:
						// The window spans CompareToNumber + 1 characters and may run past the end
						// of the value. For example, start 2 with CompareToNumber 2 gives stop 5.
						stopCompareLeft = startCompareLeft + CompareToNumber + 1;
						stopCompareRight = startCompareRight + CompareToNumber + 1;
						break;

					//Сравнение строк до указанной подстроки
					case CompareToKind.ToString:
						stopCompareLeft = startCompareLeft;
						for (int k = CompareFromNumber; k >= 0 && !isEmptyLeft; k--)
						{
							// The search begins one past the current position, so a match exactly
							// at the start is skipped. In "a-b-c" from start 2 with "-", one pass
							// finds 3, so the window is "b". If there is no match, the window runs
							// to the end.
							stopCompareLeft = leftValue.IndexOf(CompareToString, stopCompareLeft + 1);

							if (stopCompareLeft == -1)
							{
								stopCompareLeft = leftValue.Length;
								break;
							}
						}

						stopCompareRight = startCompareRight;
						for (int k = CompareFromNumber; k >= 0 && !isEmptyRight; k--)
						{
							stopCompareRight = rightValue.IndexOf(CompareToString, stopCompareRight + 1);

							if (stopCompareRight == -1)
							{
								stopCompareRight = rightValue.Length;
								break;
							}
						}

						break;

					//Сравнение строк до конца
					case CompareToKind.ToEndOfString:
						stopCompareLeft = leftValue.Length;
						stopCompareRight = rightValue.Length;
						break;
				}
			}

			// A window whose end is not past its start also counts as empty.
			isEmptyLeft = isEmptyLeft || startCompareLeft >= stopCompareLeft;
			isEmptyRight = isEmptyRight || startCompareRight >= stopCompareRight;

			if (isEmptyLeft || isEmptyRight)
			{
				if (isEmptyLeft && isEmptyRight)
				{
					return 0;
				}

				// Empty windows go first only with EmptyRecordToBegin and otherwise go last;
				// Ascending does not change this.
				if (EmptyRecordToBegin)
				{
					if (isEmptyLeft)
					{
						return -1;
					}
					else
					{
						return 1;
					}
				}

				if (isEmptyRight)
				{
					return -1;
				}
				else
				{
					return 1;
				}
			}

			switch (CompareType)
			{
				//Сравнение строк
				case CompareType.Literal:
					// Compares only the overlapping part of the windows and returns
					// string.Compare's own result, not just -1 or 1. On a tie, the shorter window
					// sorts first when ascending.
					int literalResult = string.Compare(leftValue, startCompareLeft, rightValue, startCompareRight, System.Math.Min(stopCompareLeft - startCompareLeft, stopCompareRight - startCompareRight));
					if (literalResult != 0)
					{
						if (Ascending)
						{
							return literalResult;
						}
						else
						{
							return -literalResult;
						}
					}

					if (stopCompareLeft - startCompareLeft == stopCompareRight - startCompareRight)
					{
						return 0;
					}

					if (Ascending)
					{
						return stopCompareLeft - startCompareLeft < stopCompareRight - startCompareRight ? -1 : 1;
					}
					else
					{
						return stopCompareRight - startCompareRight < stopCompareLeft - startCompareLeft ? -1 : 1;
					}

				//Сравнение строк как чисел
				case CompareType.Numeric:
					// The end is clipped to the value's length, because ToNumberOfChars can place
					// it past the end.
					string leftString = leftValue.Substring(startCompareLeft, System.Math.Min(stopCompareLeft, leftValue.Length) - startCompareLeft);
					string rightString = rightValue.Substring(startCompareRight, System.Math.Min(stopCompareRight, rightValue.Length) - startCompareRight);

					// Parsing uses the current culture, and text that fails to parse counts as 0.
					// Values within 1e-06 of each other compare equal.
					double.TryParse(leftString, out double leftNumber);
					double.TryParse(rightString, out double rightNumber);

					if (System.Math.Abs(leftNumber - rightNumber) < 1e-06) 
					{
						return 0;
					}

					if (Ascending)
					{
						return leftNumber < rightNumber ? -1 : 1;
					}
					else
					{
						return rightNumber < leftNumber ? -1 : 1;
					}

				//Умное(!) сравнение строк
				case CompareType.Mixed:
					string leftStringMixed = leftValue.Substring(startCompareLeft, System.Math.Min(stopCompareLeft, leftValue.Length) - startCompareLeft);
					string rightStringMixed = rightValue.Substring(startCompareRight, System.Math.Min(stopCompareRight, rightValue.Length) - startCompareRight);

					return CompareHelper.CompareMixed(leftStringMixed, rightStringMixed, Ascending);

				default:
					return 0;
			}
		}

		internal void ReplaceColumnId(string oldId, string newId)
		{
			if (string.Compare(ColumnId, oldId) == 0)
			{
				ColumnId = newId;
			}
		}

		internal void CopyTo(SortRule target)
		{
			// Copies only the serialized settings, so the target resolves its column from ColumnId
			// through its own Group.
			target.ColumnId = ColumnId;
			target.CompareFromKind = CompareFromKind;
			target.CompareToKind = CompareToKind;
			target.CompareFromNumber = CompareFromNumber;
			target.CompareToNumber = CompareToNumber;
			target.CompareFromString = CompareFromString;
			target.CompareToString = CompareToString;
			target.CompareType = CompareType;
			target.Ascending = Ascending;
			target.EmptyRecordToBegin = EmptyRecordToBegin;
		}

		#endregion
	}
}
