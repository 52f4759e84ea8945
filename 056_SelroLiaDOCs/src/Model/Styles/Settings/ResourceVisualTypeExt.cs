/*
 * Provides display names for resource visual types and a check for the types tied to project
 * comparison. Both use exhaustive switches over the enum, and unknown values fall to safe
 * defaults.
 */
using SelroLia.DOCs.References.Styles;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.Styles.Settings
{
	public static class ResourceVisualTypeExt
	{
		public static string GetName( this ResourceVisualType type )
		{
			switch( type )
			{
			// Undefined and any value not listed below both map to the same "not set" caption.
			case ResourceVisualType.Undefined:
				return Texts.IsNotSet;

			case ResourceVisualType.Workload:
				return Texts.ResourceWorkloadVisualTypeCaption;

			case ResourceVisualType.WorkloadBeyondProjectElementInterval:
				return Texts.WorkloadBeyondProjectElementIntervalVisualTypeCaption;

			case ResourceVisualType.WorkloadPlaceholder:
				return Texts.ResourceWorkloadPlaceholderVisualTypeCaption;

			case ResourceVisualType.WorkloadBeyondProjectElementIntervalPlaceholder:
				return Texts.WorkloadBeyondProjectElementIntervalPlaceholderVisualTypeCaption;

			case ResourceVisualType.WorkloadExceededWorkTimeFund:
				return Texts.ResourceWorkloadExceededWorkTimeFundCaption;

			case ResourceVisualType.WorkloadPendingSave:
				return Texts.WorkloadPendingSaveVisualTypeCaption;

			case ResourceVisualType.FromComparedProject:
				return Texts.ResourceFromComparedProjectVisualTypeCaption;

			case ResourceVisualType.GreaterThanComparedProject:
				return Texts.ResourceGreaterThanComparedProjectTypeCaption;

			case ResourceVisualType.LesserThanComparedProject:
				return Texts.ResourceLesserThanComparedProjectCaption;

			case ResourceVisualType.DifferenceFromComparedProject:
				return Texts.ResourceDifferenceFromComparedProjectCaption;

			default: 
				return Texts.IsNotSet;
			}
		}

		/// <summary>
		/// Returns true only for the four comparison types, which describe differences from a
		/// compared project. Every other value, including Undefined, returns false.
		/// </summary>
		public static bool IsUsedForPlanOnly( this ResourceVisualType type )
		{
			switch( type )
			{
			case ResourceVisualType.FromComparedProject:
			case ResourceVisualType.GreaterThanComparedProject:
			case ResourceVisualType.LesserThanComparedProject:
			case ResourceVisualType.DifferenceFromComparedProject:
				return true;
			}

			return false;
		}
	}
}
