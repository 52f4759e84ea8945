/*
 * A macro state in a procedure that links to one Macro and keeps the name of the method to call in
 * a string parameter. Validation accepts a macro either from the stored link or as a
 * procedure-level parameter value, and then checks the stored macro once per walk. Through
 * ISupportMacros it returns its single stored macro, whatever link Guid is passed. Exit context
 * data comes from the base class with its state class Guid cleared. Removing the macro link
 * without a replacement clears the method name.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Макрос
	/// </summary>
	public class MacrosObject : StateObject, ISupportMacros
	{
		internal MacrosObject( StateReference reference )
			: base( reference )
		{
		}

		#region Поля

		public StringParameter Method
		{
			// The as cast returns null, not an exception, when the entry is not a StringParameter.
			get { return ParameterValues[ Fields.Method ] as StringParameter; }
		}

		#endregion

		#region Макрос

		public static class Relations
		{
			public static readonly Guid Macros = new Guid( "1083b945-fd93-4050-b154-461144a9f59a" ); 
		}

		public static class Fields
		{
			public static readonly Guid Method = new Guid( "81a96737-62d0-40ce-97e1-3e1192e9c8ee" ); // Метод
		}


		/// <summary>
		/// The group of this link supplies the empty-relation detail when no macro is set.
		/// </summary>
		internal OneToOneLink MacroLink => Links.ToOne[ Relations.Macros ];

		public Macro Macros => GetObject( Relations.Macros ) as Macro;

		/// <summary>
		/// Macros reads the currently linked object, while this property reads the stored link.
		/// Validation and GetMacro use the stored one.
		/// </summary>
		public Macro StorageMacros => this.GetStorageLinkedObject<Macro>( Relations.Macros );

		#endregion
		#region Проверка

		internal override CheckRuleResult IsMainParametersSet( HashSet<Guid> checkedItems, Dictionary<Guid, bool> checkedData )
		{
			if ( !checkedItems.Add( this.Guid ) )
				return CheckRuleResult.Success;

			Macro macros = this.StorageMacros;
			List<FailureRuleResultDetail> resultDetails = new List<FailureRuleResultDetail>();

			if ( macros == null )
			{
				// A missing stored macro is not an error when the procedure supplies a value for
				// the macro relation.
				if ( this.GetParameterValue( this, Relations.Macros ) == null )
				{
					resultDetails.Add( new EmptyToOneRelationResultDetail( this, this.MacroLink.LinkGroup ) );
				}
			}
			else if ( checkedItems.Add( macros.Guid ) )
			{
				// The macro Guid goes into the same visited set, so a macro shared by several
				// states is checked only once per walk.
				RuleMainParameterManager.Check( macros, resultDetails );
			}

			return CheckRuleResult.Get( resultDetails );
		}

		#endregion

		public Macro GetMacro( Guid linkGuid )
		{
			// linkGuid is ignored. IsMacroLink tells whether a Guid names this state's macro
			// relation.
			return this.StorageMacros;
		}

		public Boolean IsMacroLink( Guid linkGuid )
		{
			return Relations.Macros == linkGuid;
		}

		protected override StateContextData CreateExitStateContextData(
			StateObject state,
			ActiveActionReferenceObject activeAction,
			IReadOnlyCollection<Guid> transitions,
            IReadOnlyCollection<ObjectInfo> nextObjects,
			IReadOnlyCollection<NextUserInfo> nextUsers,
			ProcessVariableCollection variableChanges,
			ProcessVariableCollection localVariableChanges,
			User executor,
			IReadOnlyCollection<CommentInfo> comments )
		{
			StateContextData context = base.CreateExitStateContextData(
				state: state,
				activeAction: activeAction,
				transitions: transitions,
				nextObjects: nextObjects,
				nextUsers: nextUsers,
				variableChanges: variableChanges,
				localVariableChanges: localVariableChanges,
				executor: executor,
				comments: comments
			);

			// Replaces whatever state class Guid the base class set with Guid.Empty.
			context.StateClassGuid = Guid.Empty;

			return context;
		}

		protected override void OnLinkChanged( LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject )
		{
			base.OnLinkChanged( link, addedObject, removedObject );

			// The method name is cleared only when a macro is removed and nothing is added.
			// Replacing one macro with another keeps the method name.
			if ( link.LinkGroup.Guid == Relations.Macros && addedObject == null )
				this.Method.Value = String.Empty;
		}
	}
}
