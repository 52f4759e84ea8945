/*
 * Builds the detail entries that explain why a validation rule failed or warned. Each entry
 * carries a display name, optional text, a detail type and a warning flag, all fixed at
 * construction. Subclasses compute their name and text with static helpers called inside the
 * base-constructor call, so those helpers validate their arguments before any base constructor
 * runs. Names are formatted from the kind of reference object involved, while
 * ProcessPredefinedExecutorsDetail and NullReferenceObjectResultDetail pass only text to
 * SystemFailureRuleDetail.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using Texts = SelroLia.DOCs.Model.Processes.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	public class FailureRuleResultDetail
	{
		/// <summary>
		/// A null or empty name is rejected. Constructors without a text parameter leave Text null,
		/// and Type keeps the enum default unless a type is passed.
		/// </summary>
		public FailureRuleResultDetail( String name, Boolean isWarning = false )
		{
			if( String.IsNullOrEmpty( name ) )
				throw new ArgumentNullException( Messages.NameIsNotSpecified );
			Name = name;
			IsWarning = isWarning;
		}
		public FailureRuleResultDetail( String name, String text, Boolean isWarning = false ) : this(name,isWarning)
		{
			// A null text becomes an empty string, so these overloads never leave Text null.
			Text = text ?? String.Empty;
		}
		public FailureRuleResultDetail( String name, String text, DetailTypes type, Boolean isWarning = false ) : this( name, text, isWarning )
		{
			Type = type;
		}
		public FailureRuleResultDetail( String name, DetailTypes type, Boolean isWarning = false ) : this( name, isWarning )
		{
			Type = type;
		}

		public String Name { get; }
		public String Text { get; }
		public DetailTypes Type { get; }
		public Boolean IsWarning { get; }
	}

	internal sealed class ProcedureEventHandlerResultDetail : FailureRuleResultDetail
	{
		/// <summary>
		/// GetName and GetText run as base-constructor arguments, before this body. A null handler
		/// is therefore rejected by GetText first, and this check is reached only after that. The
		/// detail is never a warning.
		/// </summary>
		public ProcedureEventHandlerResultDetail( ProcessEventHandler handler, ReferenceObject referenceObject, Model.Macros.MacroValidationResults results ) : base( GetName( referenceObject ), GetText( handler, results ), false )
		{
			if(handler == null)
				throw new ArgumentNullException(nameof(handler));
		}

		/// <summary>
		/// The object is tested as a procedure, then a state, then a branch, and any other kind
		/// throws ArgumentException. For a branch, the format receives the branch as {0}, its
		/// owning procedure as {1} and its owning state as {2}.
		/// </summary>
		private static String GetName( ReferenceObject referenceObject )
		{
			if(referenceObject == null)
				throw new ArgumentNullException(nameof(referenceObject));
			ProcedureReferenceObject procedure = referenceObject as ProcedureReferenceObject;
			if(procedure != null)
				return String.Format( Texts.ProcedureFailureRuleResultDetailNameFormat, procedure );
			StateObject state = referenceObject as StateObject;
			if(state != null)
				return String.Format( Texts.StateFailureRuleDetailNameFormat, state, state.OwnerProcedure );
			BranchObject branch = referenceObject as BranchObject;
			if(branch != null)
				return String.Format( Texts.BranchFailureRuleDetailNameFormat, branch, branch.OwnerState.OwnerProcedure, branch.OwnerState );
			throw new ArgumentException(nameof(referenceObject));
		}
		
		private static String GetText( ProcessEventHandler handler, Model.Macros.MacroValidationResults results )
		{
			if(handler == null)
				throw new ArgumentNullException(nameof(handler));
			if(results == null)
				throw new ArgumentNullException(nameof(results));

			// The resource format is extended with ":{1}{2}", so the handler fills {0}, and the
			// validation results follow a colon on a new line given by Environment.NewLine.
			return String.Format(
				Texts.EventHandlerDetailTextFormat + ":{1}{2}",
				handler,
				Environment.NewLine,
				results );
		}
	}


	internal class ProcedureFailureRuleResultDetail : FailureRuleResultDetail
	{
		public ProcedureReferenceObject Procedure { get; }
		/// <summary>
		/// Passes an empty string rather than null, and the detail is not a warning.
		/// </summary>
		public ProcedureFailureRuleResultDetail( ProcedureReferenceObject procedure ) : this( procedure, String.Empty ) { }
		public ProcedureFailureRuleResultDetail( ProcedureReferenceObject procedure, String text, Boolean isWarning = false ) : base( GetName( procedure, isWarning ), text, isWarning )
		{
			Procedure = procedure;
		}

		/// <summary>
		/// The warning flag chooses between the warning and failure name formats, with the
		/// procedure as {0}.
		/// </summary>
		private static String GetName(ProcedureReferenceObject procedure, Boolean isWarning)
		{
			if(procedure == null)
				throw new ArgumentNullException(nameof(procedure));
			return String.Format(isWarning
				? Texts.ProcedureWarningRuleResultDetailNameFormat
				: Texts.ProcedureFailureRuleResultDetailNameFormat,
			procedure);
		}
	}

	internal class ProcedureNoExceptionResultDetail : ProcedureFailureRuleResultDetail
	{
		/// <summary>
		/// Always a warning, with fixed text.
		/// </summary>
		public ProcedureNoExceptionResultDetail( ProcedureReferenceObject procedure ) : base( procedure, Texts.ProcedureNoExceptionResultDetailText, isWarning: true ) { }
	}

	internal class ProcedureNoStateResultDetail : ProcedureFailureRuleResultDetail
	{
		public ClassObject ClassObject { get; }
		/// <summary>
		/// GetText rejects a null class object before the base constructor runs. The detail is not
		/// a warning.
		/// </summary>
		public ProcedureNoStateResultDetail( ProcedureReferenceObject procedure, ClassObject classObject ) : base( procedure, GetText( classObject ) )
		{
			ClassObject = classObject;
		}
		private static String GetText(ClassObject classObject)
		{
			if(classObject == null)
				throw new ArgumentNullException(nameof(classObject));
			return String.Format( Texts.ProcedureNoStateResultDetailTextFormat, classObject );
		}
	}
	
	internal sealed class ProcedureWorksEmptyResultDetail : ProcedureFailureRuleResultDetail
	{
		/// <summary>
		/// isWarning keeps its default of false, so this detail is reported as a failure.
		/// </summary>
		public ProcedureWorksEmptyResultDetail( ProcedureReferenceObject procedure ) : base( procedure, Texts.NoAnyWorkInProcedureWarning ) { }
	}

	internal class ProcessPredefinedExecutorsDetail : SystemFailureRuleDetail
	{
		public ProcessPredefinedExecutorsDetail( StateObject state ) : base( GetText( state ) )
		{
		}

		private static string GetText( StateObject state )
		{
			if( state == null )
				throw new ArgumentNullException( nameof( state ) );
			// The state fills {0} and its owning procedure fills {1}.
			return string.Format( Texts.ProcessPredefinedExecutorsDetailTextFormat, state, state.OwnerProcedure );
		}
	}

	internal class MacroValidatingErrorResultDetail : ReferenceObjectResultDetail
	{
		/// <summary>
		/// The macro is passed as the reference object, so its name is built by
		/// ReferenceObjectResultDetail.GetName.
		/// </summary>
		public MacroValidatingErrorResultDetail(Macro macro) : base( macro, Texts.MacroCompileFail ) { }
	}

	internal class NullReferenceObjectResultDetail : SystemFailureRuleDetail
	{
		/// <summary>
		/// The object name fills {0}. A null name is formatted as an empty string by String.Format.
		/// </summary>
		public NullReferenceObjectResultDetail(String objectName) : base(String.Format(
			Texts.NullReferenceObjectResultDetailTextFormat,
			objectName)) { }
	}
	internal class ReferenceObjectResultDetail : FailureRuleResultDetail
	{
		public ReferenceObjectResultDetail( ReferenceObject referenceObject, String text ) : base( GetName( referenceObject ), text )
		{
			ReferenceObject = referenceObject;
		}
		public ReferenceObjectResultDetail( ReferenceObject referenceObject, String text, DetailTypes type ) : base( GetName( referenceObject ), text, type )
		{
			ReferenceObject = referenceObject;
		}

		public ReferenceObject ReferenceObject { get; }
		private static String GetName(ReferenceObject referenceObject)
		{
			if(referenceObject == null)
				throw new ArgumentNullException(nameof(referenceObject));

			// A slave reference is named after its parameter group's reference info instead of its
			// own reference name. The object fills {0} and this name fills {1}.
			var name = referenceObject.Reference.IsSlave ? referenceObject.Reference.ParameterGroup.ReferenceInfo.Name : referenceObject.Reference.Name;

			return String.Format(Texts.ReferenceObjectRuleResultName,
			referenceObject, name);
		}
	}


}
