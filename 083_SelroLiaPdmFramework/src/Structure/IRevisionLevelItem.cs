namespace SelroLia.PdmFramework.Structure
{
	/// <summary> Интерфейс реализации варианта версионирования. </summary>
	public interface IRevisionLevelItem
	{
		/// <summary> Название варианта версионирования. </summary>
		string Name { get; }
	}
}
