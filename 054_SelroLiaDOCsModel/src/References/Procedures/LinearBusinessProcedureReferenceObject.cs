/*
 * Guards check-out and check-in of a linear business procedure and builds its name. While the
 * reference is in prototype mode, both operations need a specific system command allowed on the
 * reference's connection, or they throw. SetProcedureName derives one string from the author, the
 * current local time and an optional main object, and writes it to both Name and ProcessName.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public class LinearBusinessProcedureReferenceObject : BusinessProcedureReferenceObject
	{
		/// <summary>
		/// The access check runs before the base call, so a denied user gets the exception before
		/// any base check-out work starts.
		/// </summary>
		protected override bool OnCheckingOut(bool delete)
		{
			CheckAccess();
			return base.OnCheckingOut(delete);
		}

		protected override bool OnCheckingIn(bool keepCheckedOut)
		{
			CheckAccess();
			return base.OnCheckingIn(keepCheckedOut);
		}

		private void CheckAccess()
		{
			if (Reference.PrototypeMode &&
				!AccessRights.IsCommandAllowed(Reference.Connection, SelroLia.DOCs.Model.Access.AccessType.System.DevelopmentCommonPrototypeLinearBusinessProcesses))
			{
				throw new InvalidOperationException(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.NotAccessDevelopmentCommonPrototypeLinearBusinessProcessesError);
			}
		}

		/// <summary>
		/// Throws ArgumentNullException when author is null, before either field is changed.
		/// </summary>
		public void SetProcedureName(User author, ReferenceObject mainObject)
		{
			string procedureName = GenerateName(author, mainObject);
			Name.Value = procedureName;
			ProcessName.Value = procedureName;
		}

		private string GenerateName(User author, ReferenceObject mainObject)
		{
			if (author == null)
			{
				throw new ArgumentNullException("author");
			}

			// Uses local time, for example "author 2000-01-31 14:05:09"; with a main object this
			// becomes "main (author 2000-01-31 14:05:09)".
			string name = string.Format("{0} {1:yyyy-MM-dd HH:mm:ss}", author, DateTime.Now);
			if (mainObject != null)
			{
				name = string.Format("{0} ({1})", mainObject, name);
			}

			// The ProcessName field's length is passed to StringsHelper.TrimMax as the limit, and
			// the same string also goes into Name.
			return StringsHelper.TrimMax(name.Trim(), ProcessName.ParameterInfo.Length, "");
		}

		internal LinearBusinessProcedureReferenceObject(ProceduresReference reference)
			: base(reference)
		{
		}
	}
}
