using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base
{
    /// <summary>
    /// Представляет базовый класс для работ с дополнительной функциональностью.
    /// </summary>
    public abstract class InnerActivity : NativeActivity
    {
    }
}
