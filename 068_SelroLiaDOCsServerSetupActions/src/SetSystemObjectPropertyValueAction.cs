/*
 * Applies one configured property override (ForceSetPropertyInfo) to a system object; only the
 * ParameterGroup type is handled, and other types do nothing. The property is found by name
 * through reflection on ParameterGroup and the group is loaded by GUID. The text value is
 * converted to the property's type, except for DefaultParameterId and UniqueIndexId, where it
 * becomes the numeric id of the parameter or index with that GUID. The save happens while the
 * master reference is inactive, and the reference is reactivated afterwards.
 */
using System;
using System.Reflection;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.ServerSetup.Configuration;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие для установки значения свойствам к системным объектам
	/// </summary>
	class SetSystemObjectPropertyValueAction : SetupAction
	{
		private readonly ForceSetPropertyInfo _setPropertyInfo;

		/// <inheritdoc />
		public SetSystemObjectPropertyValueAction(ForceSetPropertyInfo setPropertyInfo)
		{
			_setPropertyInfo = setPropertyInfo;
			ActionGuid = Guid.Empty;
			// ActionName includes the object type, GUID and property, so each configured override
			// gets its own name while ActionGuid stays empty.
			ActionName = $"{nameof(SetSystemObjectPropertyValueAction)}_{_setPropertyInfo.Type.EnumToString()}_{_setPropertyInfo.Guid}_{_setPropertyInfo.Property}";
			ActionComment = $"{ServerResources.Strings.Texts.SetSystemObjectPropertyValueAction} {_setPropertyInfo.Type.EnumToString()} {_setPropertyInfo.Guid} {_setPropertyInfo.Property} {_setPropertyInfo.Value}";
		}

		/// <inheritdoc />
		protected override void Run(DatabaseSession session)
		{
			if (_setPropertyInfo.Type == SetObjectType.ParameterGroup)
				SetParameterGroupProperty(session, _setPropertyInfo.Guid, _setPropertyInfo.Property, _setPropertyInfo.Value);
		}

		/// <inheritdoc />
		public override string ActionComment => Strings.Texts.SetSystemObjectPropertyValueAction;

		private void SetParameterGroupProperty(DatabaseSession session, Guid groupId, string propertyName, string propertyValue)
		{
			
			// Type.GetProperty(string) matches public properties by exact, case-sensitive name; if
			// none matches, a warning is logged and nothing changes.
			var property = typeof(ParameterGroup).GetProperty(propertyName);
			if (property == null)
			{
				ActionsLogger.NLog.Warn($"{nameof(SetSystemObjectPropertyValueAction)} {Strings.Texts.ParameterGroupPropertyNotFound}", groupId, propertyName);
				return;
			}

			var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			var group = gateway.GetParameterGroup(groupId, true, true, true, true);
			if (group == null)
			{
				ActionsLogger.NLog.Warn($"{nameof(SetSystemObjectPropertyValueAction)} {Strings.Texts.ParameterGroupNotFound}", groupId);
				return;
			}

			object value = null;
			// These two properties store internal ids, so the configured text is a GUID that is
			// resolved to Key.Id within the loaded group; if that GUID isn't found, a warning is
			// logged and the action stops.
			if (propertyName == nameof(ParameterGroup.DefaultParameterId))
			{
				if (Guid.TryParse(propertyValue, out var parameterGuid))
				{
					var parameter = group.Parameters.Find(parameterGuid);
					if (parameter == null)
					{
						ActionsLogger.NLog.Warn($"{nameof(SetSystemObjectPropertyValueAction)} {Strings.Texts.ParameterNotFound}", parameterGuid);
						return;
					}

					value = parameter.Key.Id;
				}
			}
			else if (propertyName == nameof(ParameterGroup.UniqueIndexId))
			{
				if (Guid.TryParse(propertyValue, out var indexGuid))
				{
					var index = group.Indexes.Find(i => i.Key.Guid == indexGuid);
					if (index == null)
					{
						ActionsLogger.NLog.Warn($"{nameof(SetSystemObjectPropertyValueAction)} {Strings.Texts.IndexNotExists}", indexGuid);
						return;
					}

					value = index.Key.Id;
				}
			}
			else if (!TypesHelper.TryConvert(propertyValue, property.PropertyType, out value))
			{
				// Reached when TypesHelper can't convert the text to the property's type; the
				// action stops without logging and without changing anything.
				return;
			}

			//Установка статуса неактивности
			var masterGroup = gateway.GetMasterGroup(group);
			// The master group's reference is made inactive before the property changes and is
			// made active again only after the group is saved with status NeedRegenerate.
			gateway.SetReferenceActivityStatus(masterGroup.Key.Id, false);

			//Установка значения
			property.SetValue(group, value);

			//Сохранение, активация зависимых объектов
			group.ActivityStatus = GroupActivityStatus.NeedRegenerate;
			gateway.SaveParameterGroup(group, 0, 0);
			gateway.SetReferenceActivityStatus(masterGroup.Key.Id, true);
		}
	}
}
