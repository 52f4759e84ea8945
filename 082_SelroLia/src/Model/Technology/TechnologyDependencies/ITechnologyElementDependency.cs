using System;
using System.Threading.Tasks;

using SelroLia.Model.Technology.References.SetOfDocuments;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;

namespace SelroLia.Model.Technology.TechnologyDependencies
{
	/// <summary>
	/// Numbering starts at 1, so default(DependencyType), which is 0, names no member.
	/// </summary>
	public enum DependencyType
	{
		FinishToStart = 1,
		FinishToFinish = 2,
		StartToStart = 3,
		StartToFinish = 4,
	}

	/// <summary>
	/// Графовая зависимость точки техпроцесса от другой
	/// </summary>
	public interface ITechnologyElementDependency
	{
		/// <summary>
		/// Id записи в БД
		/// </summary>
		int Id { get; }

		Guid Guid { get; }
		/// <summary>
		/// Тип зависимости
		/// </summary>
		DependencyType Type { get; set; }

		/// <summary>
		/// Начальная точка зависимости (т.е. зависимость этой точки зависит от точки ToObject)
		/// </summary>
		SelroLia.Model.Technology.TechnologyDependencies.Interfaces.ISupportDependencies FromObject { get; set; }

		/// <summary>
		/// Конечная точка зависимости (т.е. зависимость точки FromObject зависит от этой точки)
		/// </summary>
		SelroLia.Model.Technology.TechnologyDependencies.Interfaces.ISupportDependencies ToObject { get; set; }

		/// <summary> 
		/// Задержка. Измеряестя в единице измерения <see cref="Unit"/> 
		/// </summary>
		double Delay { get; set; }

		/// <summary>
		/// <see cref="Unit"/> измерения для <see cref="Delay"/>
		/// </summary>
		Unit Unit { get; set; }

		/// <summary>
		/// Получить значение задержки в минутах
		/// </summary>
		/// <returns></returns>
		double GetDelayInMinutes();

		void Save();
		void Delete();
		/// <summary>
		/// ValueTask comes here from System.Threading.Tasks.Extensions. Await it at most once.
		/// </summary>
		ValueTask DeleteAsync();
	}
}
