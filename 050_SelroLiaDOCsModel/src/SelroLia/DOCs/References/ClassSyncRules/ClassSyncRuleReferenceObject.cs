/*
 * Reads the source and target class paths of one class sync rule as strings, taking each from the
 * field whose guid is in FieldKeys.
 */
using System;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.ClassSyncRules
{
	/// <summary>
	/// Правило синхронизации класса: класс источника (ClassPath) и класс приемника (ExternalClassPath) в виде "[guid]".
	/// </summary>
	public class ClassSyncRuleReferenceObject : SpecialReferenceObject<ClassSyncRulesReference>
	{
		public static class FieldKeys
		{
			public static readonly Guid ClassPath = new Guid("85705b5b-05e3-4833-abba-1d38ca85771b");

			public static readonly Guid ExternalClassPath = new Guid("ebabf885-41a4-4c74-9358-e89148333a60");
		}

		internal ClassSyncRuleReferenceObject(ClassSyncRulesReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Read-only here: the value comes from GetString on the field, and no setter is offered.
		/// </summary>
		public string ClassPath => this[FieldKeys.ClassPath].GetString();

		public string ExternalClassPath => this[FieldKeys.ExternalClassPath].GetString();
	}
}
