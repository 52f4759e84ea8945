/*
 * Widens string parameters of destination nomenclature classes so each is as long as the reference
 * parameter its rule maps from. Run loads the nomenclature tree and its classes, then for each
 * class tied to a reference and having rules loads that reference's tree and compares each rule's
 * pair of parameters. When a parameter is saved while the nomenclature reference is active, the
 * reference is deactivated before saving and reactivated once at the end.
 */
using System;
using System.Collections.Generic;
using static SelroLia.DOCs.Data.Settings;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Parameters;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseToolkit;
using Microsoft.SqlServer.Server;
using System.Windows.Forms;
using System.Linq.Expressions;
using Microsoft.Win32.SafeHandles;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.ServerSetup;
using static SelroLia.DOCs.Converter.Legacy.LegacyClasses;
using SelroLia.DOCs.Server.Queries;
using SelroLia.DOCs.Containers;
using static SelroLia.DOCs.Converter.Legacy.LegacyGroups;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Utils;
using SelroLia.DOCs.DatabaseObjects.Gateways.Queries;
using System.Data.SqlClient;

namespace SelroLia.DOCs.Converter.Actions
{
	class CheckNomenclatureParametersAction : SetupAction
	{
		private string _sourceDbName { get; set; }
		private string _sourceUserLogin { get; set; }
		private string _sourceUserPassword { get; set; }
		private SelroLia.DOCs.DatabaseObjects.Import.ImportContext _context;
		public CheckNomenclatureParametersAction(ImportContext context)
		{
			this._context = context;
		}

		protected override void Run(DatabaseSession destinationDatabaseSession)
		{
			ClassesGateway destinationClassesGateway = new ClassesGateway(destinationDatabaseSession.Database, DefaultSession);
			ParameterGroupsGateway destinationParameterGroupsGateway = new ParameterGroupsGateway(destinationDatabaseSession.Database, DefaultSession);
			ParametersGateway destinationParametersGateway = new ParametersGateway(destinationParameterGroupsGateway);

			ParameterGroupCollection nomenclatureTree = destinationParameterGroupsGateway.GetParameterGroupTree(new GuidKey(0, SystemParameterGroups.Nomenclature), LoadChildParameterGroupsMode.All, true, true);
			if (nomenclatureTree == null)
				return;
			ReferenceClassesInfo nomenclatureClassesInfo = destinationClassesGateway.GetReferenceClasses(nomenclatureTree.GetMasterGroup().Key.Id, true, false);
			List<NomenclatureClassObject> nomenclatureClasses = new List<NomenclatureClassObject>();
			// Every class, abstract ones included, is cast to NomenclatureClassObject; any other
			// type throws.
			foreach (ClassObject classObject in nomenclatureClassesInfo.Classes)
			{
				nomenclatureClasses.Add((NomenclatureClassObject)classObject);
			}
			bool isActivityActive = false;
			foreach (NomenclatureClassObject nomenclatureClass in nomenclatureClasses)
			{
				// A class with no reference, no reference class or no rules has nothing to widen.
				if (nomenclatureClass.ReferenceClassId == 0 || nomenclatureClass.ReferenceId == 0 || nomenclatureClass.Rules.Count == 0)
					continue;
				// The reference tree is looked up by numeric id with an empty GUID.
				ParameterGroupCollection oldReference = destinationParameterGroupsGateway.GetParameterGroupTree(new GuidKey(nomenclatureClass.ReferenceId, Guid.Empty), LoadChildParameterGroupsMode.All, true, true);
				if (oldReference == null)
					continue;

				foreach (NomenclatureRule nRule in nomenclatureClass.Rules)
				{
					KeyValuePair<ParameterGroup, ParameterInfo> nParameter = nomenclatureTree.FindParameter(nRule.NomenclatureParameterId);
					KeyValuePair<ParameterGroup, ParameterInfo> refParameter = oldReference.FindParameter(nRule.ReferenceParameterId);
					// Only string-to-string pairs where the reference is strictly longer are
					// widened; a nomenclature length of -1 or below is left as is. Example:
					// nomenclature 50 and reference 100 becomes 100; a reference of 50 or 40 is
					// skipped.
					if (nParameter.Value == null || refParameter.Value == null || !ParameterTypeInfo.IsString(nParameter.Value.ParameterType) || !ParameterTypeInfo.IsString(refParameter.Value.ParameterType) || nParameter.Value.Length <= -1 || refParameter.Value.Length <= nParameter.Value.Length)
						continue;

					nParameter.Value.Length = refParameter.Value.Length;
					// Checked before each save, so the reference is switched off only when a
					// change is actually made.
					if (nomenclatureTree.GetMasterGroup().ActivityStatus == GroupActivityStatus.Normal)
					{
						destinationParameterGroupsGateway.SetReferenceActivityStatus(nomenclatureTree.GetMasterGroup().Key.Id, false, null);

						isActivityActive = true;
					}
					destinationParametersGateway.SaveParameterInfo(nParameter.Value);
				}
			}
			// Reactivation happens once, after all saves, and only if the reference was switched
			// off here.
			if (isActivityActive)
				destinationParameterGroupsGateway.SetReferenceActivityStatus(nomenclatureTree.GetMasterGroup().Key.Id, isActivityActive, null);
		}

		public override string ToString()
		{
			return string.Format(Converter.Properties.Resources.CheckNomenclatureParameters);
		}
	}
}
