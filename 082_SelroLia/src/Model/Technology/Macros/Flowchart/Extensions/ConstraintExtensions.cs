using System.Activities;
using System.Activities.Validation;
using System.Collections.ObjectModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.Flowchart.Interfaces;

namespace SelroLia.Model.Technology.Macros.Flowchart.Extensions
{
	/// <summary>
	/// Правила проверки аргументов технологических действий: ошибка в дизайнере, если обязательный
	/// аргумент не задан (как у правил объектной модели макросов).
	/// </summary>
	public static class ConstraintExtensions
	{
		public static void AddProcessingMode<T>(this Collection<Constraint> constraints, T activity) where T : IProcessingModeActivity
		{
			DelegateInArgument<T> activityDelegate = new DelegateInArgument<T>();
			constraints.AddConstraint(activityDelegate, activity, false, "Режим", context => activityDelegate.Get(context).ProcessingMode.AssertExpression());
		}
	}
}
