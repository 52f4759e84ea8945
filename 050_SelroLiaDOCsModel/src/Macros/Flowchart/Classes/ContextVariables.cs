/*
 * Defines the built-in context variables a flowchart macro can read: the current object, the
 * current hierarchy link and the current user. Each one is a ContextVariableInfo subclass whose
 * name starts with VariableInfo.ContextKey, which is how VariableInfo tells it apart from workflow
 * variables. Each resolves its value in two forms, raw (GetValue) or wrapped as an accessor object
 * (GetAccessorValue), from either a running ActivityContext or a plain MacroContext.
 * ContextVariables holds one shared instance of each and also exposes them together as an array.
 */
using System;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.Internal.Classes;
using SelroLia.DOCs.Resources.Strings;
using System.Activities;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	/// <summary>
	/// Base for context variables. Every concrete subclass must override all four value getters,
	/// since the versions here throw NotImplementedException carrying the display name.
	/// </summary>
	public abstract class ContextVariableInfo : VariableInfo
	{
		public abstract Type ActivityType { get; }

		/// <summary>
		/// Sets DefaultType first and derives Type from it. EndInitialize is called without the
		/// flag, so the accessor lookup can fill Reference and Classes but leaves this DefaultType
		/// as it is.
		/// </summary>
		public ContextVariableInfo(string displayName, string variableName, DefaultSupportedType defaultType, string description, string groupName = null)
		{
			InitializeContext(displayName, variableName, description, groupName);
			DefaultType = defaultType;
			Type = AccessorManager.GetDefaultTypeClass(defaultType);
			EndInitialize();
		}

		/// <summary>
		/// Takes the type directly and lets EndInitialize(true) take DefaultType from the accessor
		/// registered for that type, if there is one.
		/// </summary>
		public ContextVariableInfo(string displayName, string variableName, Type type, string description, string groupName = null)
		{
			InitializeContext(displayName, variableName, description, groupName);
			Type = type;
			EndInitialize(true);
		}

		private void InitializeContext(string displayName, string variableName, string description, string groupName)
		{
			if (string.IsNullOrWhiteSpace(variableName))
				throw new ArgumentNullException(nameof(variableName));

			// For "CurrentObject" this gives VariableName "Context.CurrentObject" and Value
			// "CurrentObject", the same split BeginInitialize makes at the first dot.
			VariableName = ContextKey + variableName;
			Value = variableName;
			IsEmbed = true;
			IsContext = true;
			DisplayName = displayName;
			Description = description;
			// GroupName is set before EndInitialize runs, so the type-name fallback there does not
			// replace it.
			GroupName = groupName ?? Texts.ContextText;
		}

		public override object GetValue(ActivityContext context)
		{
			throw new NotImplementedException(DisplayName);
		}

		public override object GetAccessorValue(ActivityContext context)
		{
			throw new NotImplementedException(DisplayName);
		}

		public override object GetValue(MacroContext context)
		{
			throw new NotImplementedException(DisplayName);
		}

		public override object GetAccessorValue(MacroContext context)
		{
			throw new NotImplementedException(DisplayName);
		}
	}

	public static class ContextVariables
	{
		private static ContextVariableInfo[] variables;

		public static ContextVariableInfo[] Variables
		{
			// Built on first read. The static readonly instances below are already initialized by
			// then, so the array holds those same three objects.
			get => variables ?? (variables = new [] { CurrentObject, CurrentHierarchyLink, CurrentUser });
		}

		public static readonly ContextVariableInfo CurrentObject = new CurrentObjectContextVariableInfo();
		public static readonly ContextVariableInfo CurrentHierarchyLink = new CurrentHierarchyLinkContextVariableInfo();
		public static readonly ContextVariableInfo CurrentUser = new CurrentUserContextVariableInfo();
	}

	internal sealed class CurrentObjectContextVariableInfo : ContextVariableInfo
	{
		public CurrentObjectContextVariableInfo() : base(Texts.CurrentObjectText, nameof(ContextVariables.CurrentObject), DefaultSupportedType.ReferenceObject, Messages.CurrentObjectActivityDescription)
		{
		}

		public override Type ActivityType => typeof(CurrentObjectActivity);

		public override object GetValue(ActivityContext context)
		{
			return context.GetMacroContext().ReferenceObject;
		}

		public override object GetAccessorValue(ActivityContext context)
		{
			return context.GetMacroProvider().GetCurrentObject();
		}

		public override object GetValue(MacroContext context)
		{
			return context.ReferenceObject;
		}

		public override object GetAccessorValue(MacroContext context)
		{
			// Wraps the raw reference object in an accessor bound to this context, matching the
			// value GetValue returns.
			return AccessorCreator.CreateObject(context.ReferenceObject, context);
		}
	}

	internal sealed class CurrentHierarchyLinkContextVariableInfo : ContextVariableInfo
	{
		public CurrentHierarchyLinkContextVariableInfo() : base(Texts.CurrentHierarchyLinkText, nameof(ContextVariables.CurrentHierarchyLink), DefaultSupportedType.HierarchyLink,  Messages.CurrentHierarchyLinkActivityDescription)
		{
		}

		public override Type ActivityType => typeof(CurrentHierarchyLinkActivity);

		public override object GetValue(ActivityContext context)
		{
			return context.GetMacroContext().HierarchyLink;
		}

		public override object GetAccessorValue(ActivityContext context)
		{
			return context.GetMacroProvider().GetCurrentHierarchyLink();
		}

		public override object GetValue(MacroContext context)
		{
			return context.HierarchyLink;
		}

		public override object GetAccessorValue(MacroContext context)
		{
			return context.CreateHierarchyLink(context.HierarchyLink);
		}
	}

	internal sealed class CurrentUserContextVariableInfo : ContextVariableInfo
	{
		public CurrentUserContextVariableInfo() : base(Texts.CurrentUserText, nameof(ContextVariables.CurrentUser), DefaultSupportedType.ReferenceObject, Messages.CurrentUserActivityDescription)
		{
			// These run after the base constructor, so they replace any Reference or Classes that
			// EndInitialize copied from the accessor. This limits the variable to the Users group
			// and the User class.
			ImageResource = "UserIcon";
			Reference = SystemParameterGroups.Users;
			this.Classes = new Guid[] { SystemClasses.Users.User };
		}

		public override Type ActivityType => typeof(CurrentUserActivity);

		public override object GetValue(ActivityContext context)
		{
			return context.GetConnection().ClientView.GetUser();
		}

		public override object GetAccessorValue(ActivityContext context)
		{
			return context.GetMacroProvider().GetCurrentUser();
		}

		public override object GetValue(MacroContext context)
		{
			return context.Connection.ClientView.GetUser();
		}

		public override object GetAccessorValue(MacroContext context)
		{
			// Both MacroContext getters ask the connection's client view for the user on every
			// call; the accessor form then wraps that user via CreateObject.
			var user = context.Connection.ClientView.GetUser();
			return context.CreateObject(user);
		}
	}
}
