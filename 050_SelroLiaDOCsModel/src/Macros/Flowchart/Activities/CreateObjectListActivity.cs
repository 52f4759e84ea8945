/*
 * Workflow activity that adds a new object to an objects list of an existing object and returns it
 * wrapped by the macro context. The owner comes from a variable, and the reference and class come
 * from designer arguments. The list is a link parameter group looked up by the ObjectsList name
 * inside that reference.
 */
using System;
using System.ComponentModel;
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	public sealed class CreateObjectListActivity : CodeActivity<object>, IReferenceActivity, IObjectsListActivity,
		IClassObjectActivity
	{
		public static readonly string Name = Texts.CreateObjectListText;

		public CreateObjectListActivity()
		{
			DisplayName = Name;
			Constraints.AddReference(this);
			Constraints.AddObjectsList(this);
		}

		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> Object { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Reference { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> ObjectsList { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> ClassObject { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			// The owner variable is checked when metadata is cached as holding a reference-object
			// accessor.
			metadata.VerifyAccessorVariable(Object, DefaultSupportedType.ReferenceObject, null, false);
			base.CacheMetadata(metadata);
		}
		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				// The owner is required, and it is read before the reference and list are
				// resolved.
				var objectAccessor = ActivityDataHelper.GetObjectAccessorValue(context, Object, true);
				var referenceInfo = ExpressionHelper.FindReference(context, Reference);

				var linkGroupName = ObjectsList.Get(context);
				ParameterGroup linkGroup;
				// An unknown list name stops the activity with ArgumentNullException carrying the
				// formatted message, before the owner is changed.
				if (!ExpressionHelper.TryParseLink(referenceInfo, linkGroupName, out linkGroup))
					throw new ArgumentNullException("linkGroup", string.Format(Messages.ObjectListNotFoundError, linkGroupName));

				// The class is resolved against the link group, not against the whole reference.
				var classObject = ExpressionHelper.FindClass(context, ClassObject, linkGroup);

				// OnChanging is called on the accessor first. The list object is then created on
				// the underlying ReferenceObject, reached through the explicit cast.
				objectAccessor.OnChanging();
				var referenceObject = ((ReferenceObject)objectAccessor).CreateListObject(linkGroup, classObject);

				return context.GetMacroContext().CreateObject(referenceObject);
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
	}
}
