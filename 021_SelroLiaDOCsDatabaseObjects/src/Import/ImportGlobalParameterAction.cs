/*
 * Import action for global parameter reference objects that adjusts the generic import at two
 * points. Before an update is saved, the object's value parameters are removed; these are the
 * group parameters whose GUIDs appear in _valueFields. After a new object is imported, the group
 * parameter found by GUID in the constructor is checked. If that parameter is present and false,
 * access to the object is limited to an Administrate entry for the administrators group and an
 * Edit group entry.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	internal class ImportGlobalParameterAction : ImportObjectAction
	{
		/// <summary>
		/// GUIDs of the group parameters treated as value fields; matching parameters are stripped
		/// from objects being updated.
		/// </summary>
		private static readonly Guid[] _valueFields = new[]
		{
			new Guid("dfda4a37-d12a-4d18-b2c6-359207f407d0"),
			new Guid("c47b4be2-0938-4811-a0a0-cc16d3990cb9"),
			new Guid("53063bd5-0d45-4357-8de5-1c031b491498"),
			SystemObjects.GlobalParametersBooleanValue,
			new Guid("745fa011-9f02-47af-9394-bbe9400829b5")
		};

		private readonly ParameterInfo _editableParameter;
		private readonly System.Collections.Generic.IEnumerable<int> _valueParameters;

		public ImportGlobalParameterAction(ImportContext context, ReferenceGateway referenceGateway, ImportGateway importGateway)
			: base(context, referenceGateway, importGateway)
		{
			// Find may return null, and ObjectCompleteAsync then skips its access step entirely.
			_editableParameter = referenceGateway.Group.Parameters.Find(new Guid("21d6ee7f-02ac-4165-a002-2fdabf543e61"));
			// This is a deferred LINQ query, so every Contains call in BeforeSaveObject enumerates
			// the group's parameters again.
			_valueParameters = referenceGateway.Group.Parameters.Where(p => _valueFields.Contains(p.Key.Guid)).Select(p => p.Key.Id);
		}

		protected override void BeforeSaveObject(ReferenceDataObject obj, bool update)
		{
			base.BeforeSaveObject(obj, update);

			// New objects keep their imported values; only updates lose the value parameters.
			if (update)
			{
				obj.Parameters.RemoveAll(p => _valueParameters.Contains(p.ParameterId));
			}
		}

		protected override async ValueTask ObjectCompleteAsync(ReferenceDataObject obj, bool update)
		{
			await base.ObjectCompleteAsync(obj, update);

			if (!update && _editableParameter != null)
			{
				// In setup or convert mode, the access cache is initialized against the reference
				// database before its AccessGroups are read below.
				if (Context.IsSetupMode || Context.IsConvertMode)
				{
					AccessCache.Instance.Initialize(ReferenceGateway.Database);
				}

				// SingleOrDefault throws if the object carries this parameter more than once; a
				// missing parameter or a null value yields null, and no access is set.
				var value = obj.Parameters.SingleOrDefault(p => p.ParameterId == _editableParameter.Key.Id)?.Value;
				// The cast requires a boxed bool; any other stored type throws
				// InvalidCastException.
				if (value != null && (bool)value == false)
				{
					var accessGateway = new AccessGateway(ReferenceGateway);
					var accessObjects = new[]
					{
						new AccessObject { UserId = UsersGateway.AdministratorsGroupId, GroupId = AccessCache.Instance.AccessGroups[SystemAccessGroups.ReferenceObject.Administrate]},
						new AccessObject { GroupId = AccessCache.Instance.AccessGroups[SystemAccessGroups.ReferenceObject.Edit] }
					};
					accessGateway.SetAccess(ReferenceGateway.Group.Key.Id, obj.Key.Id, 0, accessObjects, null, false, true);
				}
			}
		}
	}
}
