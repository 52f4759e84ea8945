/*
 * Step-level variable data exposes only a Name that points to a process-level variable-data
 * object. The parameter collection it creates turns that Name into an InheritedNameParameter,
 * which finds the process through the owning step's operation.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.DOCsObjectExtensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Groups;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Domains;

namespace SelroLia.Model.Technology.References.TechnologyElements.VariableData
{
	using SelroLia.Model.Technology.MachiningGroups;
	using SelroLia.Model.Technology.ProcessSheets;

	#region StepVariableDataObject
	public class StepVariableDataObject : VariableDataReferenceObject
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="StepVariableDataObject"/>.
		/// </summary>
		/// <param name="reference">Справочник переменных данных.</param>
		internal StepVariableDataObject(VariableDataReference reference)
			: base(reference)
		{
		}
		#region Структура объекта
		/// <summary>
		/// Переменные данные
		/// </summary>
		public InheritedNameParameter Name
		{
			get { return (InheritedNameParameter)this[FieldKeys.Name]; }
		}
		#endregion

		#region Методы
		protected override ReferenceObjectParameters CreateParameters()
		{
			// Returns the collection that builds Name as an InheritedNameParameter, the type the
			// Name property casts to.
			return new VariableDataObjectParameters(this);
		}
		#endregion
	}
	#endregion
}
