using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Notification.ServerEventHandlers;
using SelroLia.DOCs.Model.References.Versions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
    /// <summary>
    /// Типы путей для передачи на сервер для создания новой версии объекта
    /// </summary>
    public enum ObjectChangeType
    {
        //изменилось параметровое поле
        Parameter, 
        // изменились связи, связанные с иерархией и иерархическими ссылками
        Link,
        // изменился этап жизненного цикла
        Stage, 
        // изменился цифровой отпечаток
        Signature, 
        // изменился порядок объектов в ссылке
        Order, 
        // изменилторец файла
        Desktop, 
        // нестандартные изменения
        Special,  
        // изменения, вызванные серверным событием
        ServerEvent
    }
}
