using System;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	/// <summary>
	/// Задает для действия блок-схемы особый выбор переходов.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class CustomTransitionSelectorAttribute : Attribute
	{
		public CustomTransitionSelectorAttribute(CustomTransitionSelectorType type)
		{
			Type = type;
		}

		/// <summary>
		/// Вид выбора переходов.
		/// </summary>
		public CustomTransitionSelectorType Type { get; }
	}

	/// <summary>
	/// Вид выбора переходов действия блок-схемы.
	/// </summary>
	public enum CustomTransitionSelectorType
	{
		/// <summary>
		/// По собственному состоянию действия.
		/// </summary>
		CustomState,
	}
}
