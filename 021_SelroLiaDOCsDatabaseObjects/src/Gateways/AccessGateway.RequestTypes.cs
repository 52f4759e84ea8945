using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Прокси-класс для вызова функций работы с правами доступа на сервере
	/// </summary>
	public partial class AccessGateway : Gateway
	{
	}

	/// <summary>
	/// Информация о запрошенных правах
	/// </summary>
	public class AccessInfoRequest
	{
		/// <summary>
		/// Создает экземпляр <see cref="AccessInfoRequest"/>, инициализируя значения прав на объект
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника ссылочного объекта</param>
		/// <param name="objectId">Идентификатор объекта ссылочного объекта</param>
		/// <param name="accessType">Тип прав, которые необходимо загрузить (если передан None, загружаются все)</param>
		/// <param name="enableCalculateParentAccessObjectId">Необходимость загружать родительские права объектов</param>
		public AccessInfoRequest(int referenceId, int objectId, AccessTypeID accessType, bool enableCalculateParentAccessObjectId)
		{
			// This overload leaves StageId at 0; a zero StageId together with nonzero ReferenceId
			// and ObjectId marks the request as being for an object rather than a stage.
			ReferenceId = referenceId;
			ObjectId = objectId;
			AccessTypeID = accessType;
			EnableCalculateParentAccessObjectId = enableCalculateParentAccessObjectId;
		}

		/// <summary>
		/// Создает экземпляр <see cref="AccessInfoRequest"/>, инициализируя значения прав на стадию жизненного цикла
		/// </summary>
		/// <param name="stageId">Идентификатор стадии жизненного цикла</param>
		/// <param name="accessType">Тип прав, которые необходимо загрузить (если передан None, загружаются все)</param>
		public AccessInfoRequest(int stageId, AccessTypeID accessType)
		{
			// ReferenceId and ObjectId stay 0 and EnableCalculateParentAccessObjectId stays false
			// here, so the request is read as a lifecycle stage request only when StageId is
			// greater than 0.
			StageId = stageId;
			// AccessTypeID.None means every access type is loaded, not that no access type is.
			AccessTypeID = accessType;
		}

		/// <summary>
		/// Идентификатор справочника ссылочного объекта
		/// </summary>
		public int ReferenceId { get; }

		/// <summary>
		/// Идентификатор объекта ссылочного объекта
		/// </summary>
		public int ObjectId { get; }

		/// <summary>
		/// Тип прав, права на который требуется загрузить, если передан None, то грузятся все
		/// </summary>
		public AccessTypeID AccessTypeID { get; }

		/// <summary>
		/// Идентификатор стадии жизненного цикла (если ReferenceId == 0, ObjectId == 0 и StageId > 0), для которой нужно загрузить права
		/// </summary>
		public int StageId { get; }

		/// <summary>
		/// Загружать ли с родительских объектов права той же степени доступа
		/// </summary>
		public bool EnableCalculateParentAccessObjectId { get; }
	}

	/// <summary>
	/// Ответ на запрос вычисления прав на объект.
	/// </summary>
	public class GetAccessResponse
	{
		/// <summary>
		/// Создает экземпляр <see cref="GetAccessResponse"/>, инициализируя идентификатор справочника объекта, его идентификатор и права на него
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника объекта</param>
		/// <param name="objectId">Идентификатор объекта</param>
		/// <param name="accessRights">Загруженные права на объект</param>
		public GetAccessResponse(int referenceId, int objectId, SelroLia.DOCs.Data.AccessRights accessRights)
		{
			// StageId stays 0 for an object response, so callers can tell which kind of response
			// this is by checking whether StageId is zero.
			ReferenceId = referenceId;
			ObjectId = objectId;
			AccessRights = accessRights;
		}

		/// <summary>
		/// Создает экземпляр <see cref="GetAccessResponse"/>, инициализируя  стадию жизненного цикла и права на нее
		/// </summary>
		/// <param name="stageId">Идентификатор стадии жизненного цикла</param>
		/// <param name="accessRights">Загруженные права на стадию жизненного цикла</param>
		public GetAccessResponse(int stageId, SelroLia.DOCs.Data.AccessRights accessRights)
		{
			// ReferenceId and ObjectId stay 0 for a stage response; match it to its request by
			// StageId alone.
			StageId = stageId;
			// The rights instance is stored as passed, with no null check, so AccessRights may be
			// null if the caller supplied null.
			AccessRights = accessRights;
		}

		/// <summary>
		/// Идентификатор справочника объекта
		/// </summary>
		public int ReferenceId { get; }

		/// <summary>
		/// Идентификатор объекта
		/// </summary>
		public int ObjectId { get; }

		/// <summary>
		/// Идентификатор стадии жизненного цикла
		/// </summary>
		public int StageId { get; }

		/// <summary>
		/// Загруженные права на объект
		/// </summary>
		public SelroLia.DOCs.Data.AccessRights AccessRights { get; }
	}
}
