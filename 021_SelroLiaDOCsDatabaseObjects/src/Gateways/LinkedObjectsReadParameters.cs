using JetBrains.Annotations;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Параметры чтения объектов, связанных ссылками.
    /// </summary>
    internal sealed class LinkedObjectsReadParameters
    {
        /// <summary>
        /// Создает экземпляр класса.
        /// </summary>
        /// <param name="referenceId">Идентификатор класса-ссылки.</param>
        /// <param name="supportDesktop">Поддерживается ли настольный клиент версии 7.1.</param>
        /// <param name="objectId">Идентификатор объекта, об удалении которого сообщается.</param>
        public LinkedObjectsReadParameters(int referenceId, bool supportDesktop, int objectId)
        {
            // ClientViewId and LoadVersion are not set here and stay 0 until assigned.
            ReferenceId     = referenceId;
            // Read-only, so desktop filtering cannot change after construction, while the ids can
            // be reassigned.
            SupportDesktop = supportDesktop;
            ObjectId       = objectId;
        }

        /// <summary>
        /// Значение true, если поддерживается настольный клиент версии 7.1; иначе - false.
        /// </summary>
        [UsedImplicitly]
        public bool SupportDesktop { get; }

        /// <summary>
        /// Идентификатор класса-ссылки.
        /// </summary>
        [UsedImplicitly]
        public int ReferenceId { get; set; }

        /// <summary>
        /// Идентификатор объекта, об удалении которого сообщается.
        /// </summary>
        [UsedImplicitly]
        public int ObjectId { get; set; }

        /// <summary>
        /// Идентификатор представления объекта, об удалении которого сообщается.
        /// </summary>
        [UsedImplicitly]
        public int ClientViewId { get; set; }

        /// <summary>
        /// Уровень контроля версий для объекта, об удалении которого сообщается.
        /// </summary>
        [UsedImplicitly]
        public int LoadVersion { get; set; }
    }
}
