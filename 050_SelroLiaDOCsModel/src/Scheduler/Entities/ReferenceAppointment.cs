/*
 * Appointment backed by a reference object. Release swaps the held object for its own id and its
 * reference's id. Afterwards GetCoreObject finds the object again in the setting's reference, but
 * only when that reference has the same id; otherwise it returns null.
 */
using System;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Scheduler.Entities
{
	public class ReferenceAppointment : CalendarAppointmentWithParameters
	{
		private ReferenceObject _referenceObject;
		private Int32 _objectId;
		private Int32 _referenceId;

		public ReferenceAppointment(
			CalendarCategorySettingBase calendarCategorySetting,
			ReferenceObject referenceObject) : base(calendarCategorySetting)
		{
			if (referenceObject == null)
			{
				throw new ArgumentNullException(nameof(referenceObject));
			}

			_referenceObject = referenceObject;
		}

		public override object GetCoreObject()
		{
			if (_referenceObject != null) return _referenceObject;

			var reference = ((CalendarReferenceSetting)Setting).Reference;
			if (reference == null || _referenceId != reference.Id) return null;

			return reference.Find(_objectId);
		}

		public override void Release()
		{
			base.Release();
			_objectId = _referenceObject.Id;
			_referenceId = _referenceObject.Reference.Id;
			_referenceObject = null;
		}

		/// <summary>
		/// Both fallbacks are built even when a stored context exists. The stored context wins,
		/// then one for the found object, then one for the connection.
		/// </summary>
		public override MacroContext GetMacroContext()
		{
			var macroContext = new MacroContext(Setting.Connection);

			if (GetCoreObject() is ReferenceObject referenceObject)
			{
				macroContext = new MacroContext(referenceObject);
			}

			return (base.GetMacroContext() ?? macroContext);
		}
	}
}
