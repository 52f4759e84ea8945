/*
 * Defines the exceptions the reference model raises when a class does not fit a parent or child
 * object, when a linked class belongs to another reference, when an object is out of date, when
 * required parameters or links are missing, and when locking an object fails. Most of them build
 * their message by filling a localized template from Strings.Messages with the objects involved.
 * The two exceptions that carry a list of missing items override ErrorDetails to name each item,
 * and the lock exception replaces the details with a fixed text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	[Serializable]
	public class ObjectClassesNotCompatibleException : ModelException
	{
		/// <summary>
		/// The message is built by GetMessage before the base constructor runs, so a null argument
		/// surfaces as ArgumentNullException instead of this exception.
		/// </summary>
		internal ObjectClassesNotCompatibleException(Reference reference, ClassObject classObject, ReferenceObject parentObject) :
			base(GetMessage(reference, classObject, parentObject))
		{
		}

		#region Создание сообщения об ошибке

		/// <summary>
		/// Public so callers can produce the same text without throwing; the template receives, in
		/// order, the class, the parent's display name, the parent's class and the reference.
		/// </summary>
		public static string GetMessage(Reference reference, ClassObject classObject, ReferenceObject parentObject)
		{
			if (reference == null)
				throw new ArgumentNullException(nameof(reference));
			if (classObject == null)
				throw new ArgumentNullException(nameof(classObject));
			if (parentObject == null)
				throw new ArgumentNullException(nameof(parentObject));

			string name = parentObject.ToString();
			// When the parent's ToString yields null or an empty string, the Guid is used so the
			// message still identifies the parent.
			if (string.IsNullOrEmpty(name))
				name = parentObject.Guid.ToString();

			return string.Format(Strings.Messages.ObjectClassesNotCompatibleError,
				classObject, name, parentObject.Class, reference);
		}

		#endregion
	}

	[Serializable]
	public class NewClassNotCompatibleWithParentObjectException : ModelException
	{
		internal NewClassNotCompatibleWithParentObjectException(ClassObject newClass, ReferenceObject parentObject) :
			base(string.Format(Strings.Messages.NewClassNotCompatibleWithParentObjectError, newClass, parentObject, parentObject.Class))
		{
		}
	}

	[Serializable]
	public class NewClassNotCompatibleWithChildObjectException : ModelException
	{
		internal NewClassNotCompatibleWithChildObjectException(ClassObject newClass, ReferenceObject childObject) :
			base(string.Format(Strings.Messages.NewClassNotCompatibleWithChildObjectsError, newClass, childObject, childObject.Class))
		{
		}
	}

	[Serializable]
	public class LinkedClassBelongsToAnotherReferenceException : ModelException
	{
		internal LinkedClassBelongsToAnotherReferenceException(ClassObject newClass, ClassObject linkedClass) :
			base(string.Format(Strings.Messages.LinkedClassBelongsToAnotherReference, newClass, linkedClass))
		{
		}
	}

	[Serializable]
	public class ObjectNotActualException : ModelException
	{
		/// <summary>
		/// Carries both the stale and the current instance, so a handler can continue with
		/// ActualObject.
		/// </summary>
		public ObjectNotActualException(ReferenceObject notActualObject, ReferenceObject actualObject) : base(Strings.Messages.ObjectNotActualExceptionMessage)
		{
			NotActualObject = notActualObject;
			ActualObject = actualObject;
		}

		public ReferenceObject NotActualObject { get; }

		public ReferenceObject ActualObject { get; }
	}

	[Serializable]
	public class RequiredParametersException : ModelException
	{
		/// <summary>
		/// AsReadOnly wraps the given list rather than copying it, so later changes to that list
		/// show through Parameters; the list must not be null.
		/// </summary>
		public RequiredParametersException(List<ParameterInfo> parameters) : base(Strings.Messages.RequiredParametersExceptionMessage)
		{
			Parameters = parameters.AsReadOnly();
		}

		/// <summary>
		/// This message names the class and the Name of the owner of its Classes collection.
		/// </summary>
		public RequiredParametersException(ClassObject classObject, List<ParameterInfo> parameters) :
			base(string.Format(Strings.Messages.ClassRequiredParametersExceptionMessage, classObject.Name, classObject.Classes.Owner.Name))
		{
			Parameters = parameters.AsReadOnly();
		}

		public ReadOnlyCollection<ParameterInfo> Parameters { get; }

		public override string ErrorDetails
		{
			get
			{
				// With an empty list the base details are kept; otherwise parameters A and B
				// become "'A', 'B'" inside the ParametersList template.
				if (Parameters.Count <= 0)
					return base.ErrorDetails;

				return string.Format(Strings.Texts.ParametersList, string.Join(", ",
					Parameters.Select(p => string.Format("'{0}'", p))));
			}
		}
	}

	[Serializable]
	public class RequiredLinksException : ModelException
	{
		public RequiredLinksException(List<LinkInfo> links) : base(Strings.Messages.RequiredLinksExceptionMessage)
		{
			Links = links.AsReadOnly();
		}

		public ReadOnlyCollection<LinkInfo> Links { get; }

		public override string ErrorDetails
		{
			get
			{
				// Same rule as for parameters: an empty list keeps the base details, otherwise
				// each link is quoted and joined with ", ".
				if (Links.Count <= 0)
					return base.ErrorDetails;

				return string.Format(Strings.Texts.LinksList, string.Join(", ",
					Links.Select(l => string.Format("'{0}'", l))));
			}
		}
	}

	[Serializable]
	public class ObjectLockErrorException : ServerErrorException
	{
		/// <summary>
		/// Passes FaultType.LockReferenceObjectError to the server-error base.
		/// </summary>
		public ObjectLockErrorException() : base(Strings.Messages.ObjectLockErrorExceptionMessage, FaultType.LockReferenceObjectError)
		{
		}

		public override string ErrorDetails
		{
			get { return Strings.Messages.ObjectLockErrorExceptionDetails; }
		}

		/// <summary>
		/// The constructor does not set this flag, so it stays false unless the thrower assigns it.
		/// </summary>
		public bool Deleted { get; set; }
	}
}
