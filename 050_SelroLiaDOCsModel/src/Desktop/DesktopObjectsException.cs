/*
 * Defines the exceptions raised when desktop operations fail, such as check-in, check-out, undoing
 * a check-out and restoring objects. One group derives from an abstract base that turns the
 * affected objects into a quoted, comma-separated string when the exception is constructed. Each
 * subclass puts that string into its own resource message template whenever Message is read, and
 * runtime serialization carries the string along. Another group pairs a fixed resource message
 * with a FaultType through ServerErrorException. The recycle-bin error instead writes the affected
 * reference objects to the log while it is being built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Desktop
{
	[Serializable]
	public abstract class DesktopObjectsException : ModelException
	{
		/// <summary>
		/// Captured once at construction, so Message never needs the original objects. For objects
		/// A and B it holds 'A', 'B', with each object wrapped in single quotes and joined by a
		/// comma and space.
		/// </summary>
		private readonly string _objectsString;

		protected DesktopObjectsException(IEnumerable<DesktopObject> objects, string message, Exception innerException)
			: base(message, innerException)
		{
			// Enumerates the sequence immediately, so objects must not be null. A lazy query is
			// evaluated here, before the exception is thrown.
			_objectsString = string.Join(", ", objects.Select(o => $"'{o}'").ToArray());
		}

		protected DesktopObjectsException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
			// Reads the string under the field's name, the same key GetObjectData writes. Renaming
			// the field changes the key on both sides.
			_objectsString = serializationInfo.GetString(nameof(_objectsString));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base data is written first so the inherited state survives alongside the objects
			// string.
			base.GetObjectData(info, context);
			info.AddValue(nameof(_objectsString), _objectsString);
		}

		protected string GetObjectsString()
		{
			return _objectsString;
		}
	}

	[Serializable]
	public class CanNotCheckOutException : DesktopObjectsException
	{
		public CanNotCheckOutException(IEnumerable<DesktopObject> objects) : this(objects, null) { }
		public CanNotCheckOutException(IEnumerable<DesktopObject> objects, Exception innerException)
			: base(objects, null, innerException)
		{
		}

		/// <summary>
		/// The base receives a null message, so this override alone supplies the text. It is
		/// formatted from the template on every read.
		/// </summary>
		public override string Message => string.Format(Resources.Strings.Messages.CantCheckOutExceptionMessage, GetObjectsString());
	}

	[Serializable]
	public class CanNotCheckInException : DesktopObjectsException
	{
		public CanNotCheckInException(IEnumerable<DesktopObject> objects) : this(objects, null) { }
		public CanNotCheckInException(IEnumerable<DesktopObject> objects, Exception innerException)
			: base(objects, null, innerException)
		{
		}

		public override string Message => string.Format(Resources.Strings.Messages.CantCheckInExceptionMessage, GetObjectsString());
	}

	[Serializable]
	public class CanNotUndoCheckOutException : DesktopObjectsException
	{
		public CanNotUndoCheckOutException(IEnumerable<DesktopObject> objects) : this(objects, null) { }
		public CanNotUndoCheckOutException(IEnumerable<DesktopObject> objects, Exception innerException)
			: base(objects, null, innerException)
		{
		}

		public override string Message => string.Format(Resources.Strings.Messages.CantUndoCheckOutExceptionMessage, GetObjectsString());
	}

	[Serializable]
	public class CanNotRestoreException : DesktopObjectsException
	{
		public CanNotRestoreException(IEnumerable<DesktopObject> objects) : this(objects, null) { }
		public CanNotRestoreException(IEnumerable<DesktopObject> objects, Exception innerException)
			: base(objects, null, innerException)
		{
		}

		public override string Message => string.Format(Resources.Strings.Messages.ObjectsCanNotBeRecovered, GetObjectsString());
	}

	[Serializable]
	public class CheckInErrorObjectsException : ServerErrorException
	{
		/// <summary>
		/// Server failure types carry no objects, only a fixed resource message and the FaultType
		/// that identifies the failure kind.
		/// </summary>
		public CheckInErrorObjectsException()
			: base(Resources.Strings.Messages.CheckInErrorObjectsExceptionMessage, FaultType.CheckInErrorObjects)
		{
		}
	}

	[Serializable]
	public class CheckInErrorException : ServerErrorException
	{
		public CheckInErrorException()
			: base(Resources.Strings.Messages.CheckInErrorExceptionMessage, FaultType.CheckInError)
		{
		}
	}

	[Serializable]
	public class UndoCheckOutErrorException : ServerErrorException
	{
		public UndoCheckOutErrorException()
			: base(Resources.Strings.Messages.UndoCheckOutErrorExceptionMessage, FaultType.UndoCheckOutError)
		{
		}
	}

	[Serializable]
	public class RestoreRecycleBinError : ServerErrorException
	{
		public RestoreRecycleBinError()
			: base(Resources.Strings.Messages.RestoreRecycleBinErrorMessage, FaultType.UndoCheckOutError)
		{
		}
	}

	[Serializable]
	public class EmptyRecycleBinError : ModelException
	{
		/// <summary>
		/// The exception message is always the no-rights text. The object details go only to the
		/// log, which is written when the exception is constructed, whether or not it is then
		/// thrown.
		/// </summary>
		public EmptyRecycleBinError(IEnumerable<DesktopObject> objects)
			: base(Resources.Strings.Messages.NoRightsToClearRecycleBin)
		{
			LogWriterLight.Instance.WriteToLogFile(this, "Error", string.Format(Resources.Strings.Messages.EmptyRecycleBinErrorMessage, GetReferenceObjectsString(objects)));
		}

		private static string GetReferenceObjectsString(IEnumerable<DesktopObject> objects)
		{
			// Only ReferenceObject entries are listed and other desktop objects are dropped. Each
			// line reads [reference id] 'reference name'.[object id] 'object'.
			var referenceObjects = objects.OfType<ReferenceObject>().ToList();
			return string.Join(Environment.NewLine, referenceObjects.Select(ro => $"[{ro.Reference.Id}] '{ro.Reference.Name}'.[{ro.Id}] '{ro}'"));
		}
	}

	[Serializable]
	public class FileCheckInErrorException : ServerErrorException
	{
		public FileCheckInErrorException()
			: base(Resources.Strings.Messages.FileCheckInErrorExceptionMessage, FaultType.FileCheckInError)
		{
		}
	}
}
