using System;

namespace SelroLia.PdmFramework.Remarks.Events
{
     /// <summary> Событие запроса/замечания. </summary>
    public interface IRemarkEvent
    {
        /// <summary> Имя события. </summary>
        string Name { get; }

        /// <summary> Глобальный идентификатор текущего события. </summary>
        Guid Guid { get; }

        /// <summary> Вызывает событие. </summary>
        void Execute();

        /// <summary> Проверяет возможность вызова события. </summary>
        /// <returns> true - разрешен. </returns>
        bool IsEnabled();

        /// <summary> Проверяет видимость события. </summary>
        /// <returns> true - виден. </returns>
        bool IsVisible();
    }
}
