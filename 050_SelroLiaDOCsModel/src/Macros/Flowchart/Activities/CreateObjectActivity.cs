/*
 * Workflow activity that creates an object in a chosen reference and returns it wrapped by the
 * macro context. The object is either a fresh instance of a class or a copy of a prototype. The
 * reference, class and prototype are resolved from designer arguments through ExpressionHelper,
 * and a parent is read only when the reference has a hierarchy. Prototype copies also copy
 * children and linked prototypes, with a handler that picks a parent folder for linked file
 * prototypes.
 */
using System;
using System.ComponentModel;
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	public sealed class CreateObjectActivity : CodeActivity<object>, IReferenceActivity, IClassObjectActivity, IPrototypeActivity
	{
		public static readonly string Name = Texts.CreateObjectText;

		public CreateObjectActivity()
		{
			DisplayName = Name;
			Constraints.AddReference(this);
		}

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Reference { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> ClassObject { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Prototype { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> ParentObject { get; set; }

		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				var referenceInfo = ExpressionHelper.FindReference(context, Reference);
				var reference = referenceInfo.CreateReference();
				// The class is resolved even when a prototype is given, but only the
				// plain-creation branch uses it.
				var classObject = ExpressionHelper.FindClass(context, ClassObject, referenceInfo);

				ReferenceObject prototypeReferenceObject = null;
				var prototypeGuid = Prototype.Get(context);
				// A null prototype id means no prototype, which leads to plain creation below.
				if (prototypeGuid != null)
					prototypeReferenceObject = ExpressionHelper.ParsePrototype(prototypeGuid, referenceInfo);

				ReferenceObject parentReferenceObject = null;
				// For a reference without hierarchy, ParentObject is ignored and the parent stays
				// null.
				if (referenceInfo.HasHierarchy)
					parentReferenceObject = ActivityDataHelper.GetReferenceObjectValue(context, ParentObject, false);

				ReferenceObject newReferenceObject;
				if (prototypeReferenceObject != null)
				{
					var copyContext = new CopyReferenceObjectsContext()
					{
						ParentObject = parentReferenceObject,
						CopyChildren = true,
						CopyLinkedPrototypes = true
					};
					// The handler is attached before CopyReferenceObject runs, so it is in place
					// whenever the copy raises NeedLinkedPrototypeParent.
					copyContext.NeedLinkedPrototypeParent += CopyContext_NeedLinkedPrototypeParent;

					// From the copy result, the object created from prototypeReferenceObject
					// itself is taken as the new object.
					newReferenceObject = reference.CopyReferenceObject(prototypeReferenceObject, copyContext)
						.GetNewObject(prototypeReferenceObject);
				}
				else
					newReferenceObject = reference.CreateReferenceObject(parentReferenceObject, classObject);

				return context.GetMacroContext().CreateObject(newReferenceObject);
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}

		/// <summary>
		/// Supplies a parent for a linked prototype. The prototype's reference is cast to
		/// FileReference, so a reference of another type throws InvalidCastException. A non-slave
		/// file reference leaves e.Parent unchanged. A slave reference gets the default folder from
		/// the link settings of its link group and master class, but only when those settings have
		/// data.
		/// </summary>
		void CopyContext_NeedLinkedPrototypeParent(object sender, LinkedPrototypeParentEventArgs e)
		{
			var fileReference = (FileReference)e.Prototype.Reference;
			if (!fileReference.IsSlave)
				return;

			var settingsData = new FileLinkAdditionalSettings(fileReference.LinkInfo.LinkGroup,
				fileReference.LinkInfo.MasterObject.Class).Data;
			if (settingsData != null)
				e.Parent = settingsData.GetDefaultFolder(fileReference.LinkInfo, true, null);
		}
	}
}
