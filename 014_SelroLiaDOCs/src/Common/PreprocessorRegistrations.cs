/*
 * Adds the built-in directive parsers and functions to a new Preprocessor. Functions that take no
 * arguments are registered as lambdas, which are called again each time they are used, so clock
 * and random values are fresh on every use. The two functions that take arguments are registered
 * as BasePreprocessorFunction objects. All random values come from one Random, shared by every
 * preprocessor and reached only through Next, which locks it.
 */
using System;
using System.Globalization;

using SelroLia.DOCs.Common.PreprocessorDirectives;
using SelroLia.DOCs.Common.PreprocessorFunctions;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Registers the built-in directives and functions on a new Preprocessor.
	/// </summary>
	internal static class PreprocessorRegistrations
	{
		/// <summary>
		/// System.Random is not safe for use from several threads at once, so this instance is only
		/// touched inside the lock in Next.
		/// </summary>
		private static readonly Random _random = new Random();

		internal static void RegisterFunctions(Preprocessor preprocessor)
		{
			preprocessor.RegisterDirective(new IfDirectiveParser());
			preprocessor.RegisterDirective(new ElseDirectiveParser());
			preprocessor.RegisterDirective(new EndIfDirectiveParser());
			preprocessor.RegisterDirective(new DefineDirectiveParser());
			preprocessor.RegisterDirective(new AppendDirectiveParser());
			preprocessor.RegisterDirective(new UndefineDirectiveParser());
			preprocessor.RegisterDirective(new RemDirectiveParser());
			preprocessor.RegisterDirective(new IncludeDirectiveParser());
			preprocessor.RegisterDirective(new BreakDirectiveParser());

			preprocessor.RegisterFunction(FunctionConsts.Names.NewLine, () => Environment.NewLine);
			preprocessor.RegisterFunction(FunctionConsts.Names.Random, () => Next(r => r.Next()));
			// Formatting with the invariant culture keeps the decimal point a dot whatever the
			// machine's culture is: a half gives "0.5", never "0,5".
			preprocessor.RegisterFunction(FunctionConsts.Names.RandomDouble, () => Next(r => r.NextDouble()).ToString(CultureInfo.InvariantCulture));
			// Next(0, 3650) never returns 3650, so the result is today minus 0 to 3649 days. The
			// "s" format gives a sortable yyyy-MM-ddTHH:mm:ss text, and the time part is always
			// 00:00:00 because the base is DateTime.Today.
			preprocessor.RegisterFunction(FunctionConsts.Names.RandomDate, () => DateTime.Today.AddDays(-Next(r => r.Next(0, 3650))).ToString("s", CultureInfo.InvariantCulture));
			// The "D" format gives 32 hex digits in hyphen-separated groups, with no braces.
			preprocessor.RegisterFunction(FunctionConsts.Names.NewGuid, () => Guid.NewGuid().ToString("D"));

			preprocessor.RegisterFunction(FunctionConsts.Names.MachineName, () => Environment.MachineName);
			preprocessor.RegisterFunction(FunctionConsts.Names.UserName, () => Environment.UserName);
			preprocessor.RegisterFunction(FunctionConsts.Names.UserDomainName, () => Environment.UserDomainName);
			// These two return bools rather than texts.
			preprocessor.RegisterFunction(FunctionConsts.Names.UserInteractive, () => Environment.UserInteractive);
			preprocessor.RegisterFunction(FunctionConsts.Names.Is64BitProcess, () => Environment.Is64BitProcess);

			// Each of these functions reads the clock on its own, so using Minute and then Second
			// on one line can mix two moments if a minute boundary passes between the two calls.
			preprocessor.RegisterFunction(FunctionConsts.Names.Second, () => DateTime.Now.Second);
			preprocessor.RegisterFunction(FunctionConsts.Names.Minute, () => DateTime.Now.Minute);
			preprocessor.RegisterFunction(FunctionConsts.Names.Hour, () => DateTime.Now.Hour);
			preprocessor.RegisterFunction(FunctionConsts.Names.Day, () => DateTime.Now.Day);
			preprocessor.RegisterFunction(FunctionConsts.Names.Month, () => DateTime.Now.Month);
			preprocessor.RegisterFunction(FunctionConsts.Names.Year, () => DateTime.Now.Year);
			preprocessor.RegisterFunction(FunctionConsts.Names.SecondUtc, () => DateTime.UtcNow.Second);
			preprocessor.RegisterFunction(FunctionConsts.Names.MinuteUtc, () => DateTime.UtcNow.Minute);
			preprocessor.RegisterFunction(FunctionConsts.Names.HourUtc, () => DateTime.UtcNow.Hour);
			preprocessor.RegisterFunction(FunctionConsts.Names.DayUtc, () => DateTime.UtcNow.Day);
			preprocessor.RegisterFunction(FunctionConsts.Names.MonthUtc, () => DateTime.UtcNow.Month);

			// The _STR forms are two-digit texts.
			preprocessor.RegisterFunction(FunctionConsts.Names.SecondStr, () => DateTime.Now.Second.ToString("00"));
			preprocessor.RegisterFunction(FunctionConsts.Names.MinuteStr, () => DateTime.Now.Minute.ToString("00"));
			preprocessor.RegisterFunction(FunctionConsts.Names.HourStr, () => DateTime.Now.Hour.ToString("00"));
			preprocessor.RegisterFunction(FunctionConsts.Names.DayStr, () => DateTime.Now.Day.ToString("00"));
			preprocessor.RegisterFunction(FunctionConsts.Names.MonthStr, () => DateTime.Now.Month.ToString("00"));
			preprocessor.RegisterFunction(FunctionConsts.Names.SecondUtcStr, () => DateTime.UtcNow.Second.ToString("00"));
			preprocessor.RegisterFunction(FunctionConsts.Names.MinuteUtcStr, () => DateTime.UtcNow.Minute.ToString("00"));
			preprocessor.RegisterFunction(FunctionConsts.Names.HourUtcStr, () => DateTime.UtcNow.Hour.ToString("00"));
			preprocessor.RegisterFunction(FunctionConsts.Names.DayUtcStr, () => DateTime.UtcNow.Day.ToString("00"));
			preprocessor.RegisterFunction(FunctionConsts.Names.MonthUtcStr, () => DateTime.UtcNow.Month.ToString("00"));

			// These are objects rather than lambdas because they read their call's arguments and
			// report how many of them they used.
			preprocessor.RegisterFunction(new EnvVarFunction());
			preprocessor.RegisterFunction(new SpecialFolderFunction());
		}

		/// <summary>
		/// Runs the given draw under the lock and returns its value. For example, r =&gt; r.Next(0,
		/// 3650) yields one int from 0 to 3649.
		/// </summary>
		private static T Next<T>(Func<Random, T> next)
		{
			lock (_random)
				return next(_random);
		}
	}
}
