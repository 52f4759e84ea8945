using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Stages
{
	/// <summary>
	/// Представляет стадию, в которой находится жизненный цикл объекта справочника.
	/// </summary>
	public class ObjectStage
	{
		private readonly ObjectStageData _data;

		internal ObjectStage(ObjectStageData data, ServerConnection connection)
		{
			_data = data;

			// Stage and user are resolved once at construction; a missing user yields null User.
			Stage = SelroLia.DOCs.Model.Stages.Stage.Find(connection, _data.StageId);
			User = connection.References.Users.Find(_data.UserId) as User;
		}

		/// <summary>
		/// Стадия, в которой находится объект <see cref="SelroLia.DOCs.Model.Stages.Stage" />.
		/// </summary>
		public Stage Stage { get; }

		/// <summary>
		/// Определяет, в какое время объект перешел в текущую стадию.
		/// </summary>
		public DateTime StartDate => _data.StartDate;

		/// <summary>
		/// Определяет, в какое время объект выходил из текущей стадии.
		/// </summary>
		/// <remarks>
		/// Может иметь значение null.
		/// </remarks>
		public DateTime? EndDate => _data.EndDate;

		/// <summary>
		/// Пользователь, изменивший стадию объекта.
		/// </summary>
		public User User { get; }

		/// <summary>
		/// Определяет выполняется ли в данный момент эта стадия обработки объекта.
		/// </summary>
		public bool IsActual => _data.IsActual;

		/// <summary>
		/// Комментарий.
		/// </summary>
		public string Comment => _data.Comment;

		/// <summary>
		/// Позволяет получить параметры объекта по их типу.
		/// </summary>
		/// <param name="parameter">Тип параметра.</param>
		public object this[ObjectStageParameter parameter] => parameter switch
		{
			ObjectStageParameter.Stage => Stage,
			ObjectStageParameter.StartDate => StartDate,
			ObjectStageParameter.EndDate => EndDate,
			ObjectStageParameter.User => User,
			ObjectStageParameter.IsActual => IsActual,
			_ => throw new NotSupportedException(parameter.EnumToString())
		};

		/// <summary>
		///  Возвращает строковое представление для данной информации о стадии ссылки.
		/// </summary>
		public override string ToString()
		{
			// An open stage with no end date shows the not-set text in place of the end.
			return $"{Stage} [{StartDate.ToShortDateString()} - {EndDate?.ToShortDateString() ?? Texts.NotSet3Text}]";
		}
	}

	/// <summary>
	/// Представляет историю стадий объекта
	/// </summary>
	public class ObjectStageInfo
	{
		private readonly ReferenceObject _owner;
		private IReadOnlyList<ObjectStage> _stagesHistory;

		internal ObjectStageInfo(ReferenceObject referenceObject)
		{
			_owner = referenceObject;
		}

		/// <summary>
		/// Возвращает актуальную запись о стадии этого объекта <see cref="ObjectStage"/> или null.
		/// Если <see cref="ObjectStage.Stage"/> равна нулю, то текущей стадией считается, создание объекта.
		/// </summary>
		public ObjectStage GetActualObjectStage()
		{
			// The cached history is tried first; if its actual stage disagrees with the object's
			// stage field, the history is reloaded from the server.
			var lastStage = GetStagesHistory(false).FirstOrDefault(x => x.IsActual);
			if (_owner.SystemFields.Stage?.Stage == lastStage?.Stage)
			{
				return lastStage;
			}
			
			return GetStagesHistory(true).FirstOrDefault(x => x.IsActual);
		}

		/// <summary>
		/// Возвращает историю стадий объекта отсортированную по хронологии от более ранних изменений к последующим.
		/// </summary>
		/// <param name="reload">Необходимость актуализировать историю с сервера.</param>
		public IReadOnlyList<ObjectStage> GetStagesHistory(bool reload = false)
		{
			// The history is cached after the first load and refetched only on request.
			if (_stagesHistory == null || reload)
			{
				var connection = _owner.Reference.Connection;
				var response = connection.Server.GetObjectStagesHistory(_owner.Reference.Id, _owner.Id);

				this._stagesHistory = response
					.Select(x => new ObjectStage(x, connection))
					.ToList();
			}
			
			return _stagesHistory;
		}
	}
}
