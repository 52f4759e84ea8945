using System.Linq;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.Utils
{
    /// <summary>
    /// Returns the caller's own object unchanged when it is not flagged as changing stand-alone, so
    /// the call is cheap to make everywhere.
    /// </summary>
    public static class ReferenceObjectExtensions
    {
        /// <summary>
        /// Возвращает актуальную версию объекта, из-за того, что не всегда можно гарантировать 
        /// правильность ссылки, в случае, когда приходили события сразу для двух объектов, одинаковых 
        /// по системному идентификатору, но один из них содержит неконсистентные данные, и в кэше он был 
        /// помечен как устаревший объект, а другой, с верными данными, пришел второй и замещал первый
        /// и теперь кэш хранит верные данные, а потребители событий - старый объект с устаревшими данными.
        /// </summary>
        /// <typeparam name="T">Тип объекта.</typeparam>
        /// <param name="object">Текущий объект.</param>
        public static T GetActual<T>(this T @object)
            where T : ReferenceObject
        {
            // Only the last stand-alone copy counts as current; if StandAloneChanging is set while
            // the copy list is empty, Last throws InvalidOperationException.
            return @object.StandAloneChanging
                ? (T)@object.StandAloneCopies.Last()
                : @object;
        }
    }
}
