namespace SelroLia.PdmFramework.Remarks.Events
{
    /// <summary> Событие, регулирующее изменения состояния запрос. </summary>
	public interface IRemarkStatusEvent : IRemarkEvent
    {
        /// <summary> Статус. </summary>
        RemarkStatus Status { get; }
    }
}
