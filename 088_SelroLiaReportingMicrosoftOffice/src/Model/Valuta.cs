using System;
using System.Text;

namespace SelroLia.Reporting.Model
{
	/// <summary>
	/// Amounts of money in words (Russian), as Word reports write a value with the format "$".
	/// </summary>
	public class Валюта
	{
		/// <summary>
		/// Roubles and kopecks: "Сто двадцать три рубля 45 копеек".
		/// </summary>
		public static readonly Валюта Рубли = new Валюта(true, "рубль", "рубля", "рублей", "копейка", "копейки", "копеек");

		private static readonly String[] UnitsMale = { "", "один", "два", "три", "четыре", "пять", "шесть", "семь", "восемь", "девять" };
		private static readonly String[] UnitsFemale = { "", "одна", "две", "три", "четыре", "пять", "шесть", "семь", "восемь", "девять" };
		private static readonly String[] Teens = { "десять", "одиннадцать", "двенадцать", "тринадцать", "четырнадцать", "пятнадцать", "шестнадцать", "семнадцать", "восемнадцать", "девятнадцать" };
		private static readonly String[] Tens = { "", "", "двадцать", "тридцать", "сорок", "пятьдесят", "шестьдесят", "семьдесят", "восемьдесят", "девяносто" };
		private static readonly String[] Hundreds = { "", "сто", "двести", "триста", "четыреста", "пятьсот", "шестьсот", "семьсот", "восемьсот", "девятьсот" };

		// The groups of three digits above the units: gender and the three word forms.
		private static readonly (Boolean male, String one, String two, String five)[] Groups =
		{
			(false, "тысяча", "тысячи", "тысяч"),
			(true, "миллион", "миллиона", "миллионов"),
			(true, "миллиард", "миллиарда", "миллиардов"),
			(true, "триллион", "триллиона", "триллионов"),
		};

		private readonly Boolean _male;
		private readonly String _one, _two, _five;
		private readonly String _centOne, _centTwo, _centFive;

		private Валюта(Boolean male, String one, String two, String five, String centOne, String centTwo, String centFive)
		{
			_male = male;
			_one = one;
			_two = two;
			_five = five;
			_centOne = centOne;
			_centTwo = centTwo;
			_centFive = centFive;
		}

		/// <summary>
		/// The whole units in words with the capital first letter, then the hundredths in figures.
		/// </summary>
		public String Пропись(Double сумма)
		{
			var negative = сумма < 0;
			var cents = (Int64)Math.Round(Math.Abs(сумма) * 100, MidpointRounding.AwayFromZero);
			var whole = cents / 100;
			cents %= 100;

			var text = new StringBuilder();
			if (negative)
			{
				text.Append("минус ");
			}

			if (whole == 0)
			{
				text.Append("ноль ");
			}
			else
			{
				for (var group = Groups.Length; group > 0; group--)
				{
					var power = (Int64)Math.Pow(1000, group);
					var triad = (Int32)(whole / power % 1000);
					if (triad != 0)
					{
						var g = Groups[group - 1];
						text.Append(Triad(triad, g.male)).Append(Form(triad, g.one, g.two, g.five)).Append(' ');
					}
				}

				text.Append(Triad((Int32)(whole % 1000), _male));
			}

			text.Append(Form(whole, _one, _two, _five));
			text.Append(' ').Append(cents.ToString("00")).Append(' ').Append(Form(cents, _centOne, _centTwo, _centFive));

			return Char.ToUpper(text[0]) + text.ToString(1, text.Length - 1);
		}

		// The words of a number below a thousand, each followed by a space.
		private static String Triad(Int32 number, Boolean male)
		{
			var text = new StringBuilder();
			Append(text, Hundreds[number / 100]);

			var rest = number % 100;
			if (rest >= 10 && rest < 20)
			{
				Append(text, Teens[rest - 10]);
			}
			else
			{
				Append(text, Tens[rest / 10]);
				Append(text, (male ? UnitsMale : UnitsFemale)[rest % 10]);
			}

			return text.ToString();
		}

		private static void Append(StringBuilder text, String word)
		{
			if (word.Length > 0)
			{
				text.Append(word).Append(' ');
			}
		}

		// The word form after a number: 1 рубль, 2-4 рубля, 0 and 5-20 рублей.
		private static String Form(Int64 number, String one, String two, String five)
		{
			var rest = number % 100;
			if (rest >= 11 && rest <= 19)
			{
				return five;
			}

			switch (rest % 10)
			{
				case 1:
					return one;
				case 2:
				case 3:
				case 4:
					return two;
				default:
					return five;
			}
		}
	}
}
