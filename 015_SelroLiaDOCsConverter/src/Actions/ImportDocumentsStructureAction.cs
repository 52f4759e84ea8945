/*
 * Import action for the document structure that adds no behaviour of its own. Its constructor
 * forwards every argument to the reference import base.
 */
using System.Collections.Generic;
using System;
using System.Data.Common;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Converter.Properties;

namespace SelroLia.DOCs.Converter.Actions
{
	class ImportDocumentsStructureAction : ImportRefrenceAction
	{
		/// <summary>
		/// Passes a new empty list in the base's list-of-ids position, so no ids are preset for
		/// this import.
		/// </summary>
		public ImportDocumentsStructureAction(DatabaseGateway sourceDatabase, int sourceRefrence, Guid sourceGroupGuid, string caption,
			ImportContext context, ParameterGroupCollection importedGroups, bool tablesNameLeave, bool fieldsNameLeave,
			bool convertVarcharToNvarchar, Guid destinationGroupGuid, bool setReferenceCaptionFromAction) :
			base(sourceDatabase, sourceRefrence, sourceGroupGuid, caption, context, importedGroups,
				tablesNameLeave, fieldsNameLeave, convertVarcharToNvarchar, destinationGroupGuid, new List<int>(), setReferenceCaptionFromAction)
		{

		}
	}
}
