/*
 * Carries the arguments for ShowFile: which file to open, printing and read-only flags, optional
 * ids, and the view area size. The constructors fill only the path, document id, parameters,
 * CanPrint and ReadOnly. Every other member keeps its default until it is set.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
	[DataContract]
	public class ShowFileContext
	{
		/// <summary>
		/// Passes an empty path and canPrint false, whereas the other short constructors pass true;
		/// ReadOnly still ends up true.
		/// </summary>
		public ShowFileContext() : this(String.Empty, 0, null, false)
		{
		}

		public ShowFileContext(string filePath) : this(filePath, 0, null, true)
		{
		}

		public ShowFileContext(string filePath, int openingDocumentId, string parameters) : this(filePath, openingDocumentId, parameters, true)
		{
		}

		public ShowFileContext(string filePath, int openingDocumentId, string parameters, bool canPrint)
		{
			FilePath = filePath;
			OpeningDocumentId = openingDocumentId;
			Parameters = parameters;
			CanPrint = canPrint;
			// The four-argument path always sets ReadOnly to true; use the five-argument
			// constructor to open a document as writable.
			ReadOnly = true;
		}

		public ShowFileContext(string filePath, int openingDocumentId, string parameters, bool canPrint, bool readOnly)
		{
			FilePath = filePath;
			OpeningDocumentId = openingDocumentId;
			Parameters = parameters;
			CanPrint = canPrint;
			ReadOnly = readOnly;
		}

		/// <summary>
		/// Every member uses EmitDefaultValue false, so null strings, zero ints, Guid.Empty and
		/// false flags are left out of the payload; this includes ReadOnly when it is false.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string FilePath { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int OpeningDocumentId { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual Guid OpeningObjectGuid { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual string Parameters { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual bool CanPrint { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual string AdditionalUniqueKey { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual bool ReadOnly { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual int SelroLiaCadWindowType { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual int ViewAreaWidth { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		public virtual int ViewAreaHeight { get; set; }

		[DataMember(Order = 11, EmitDefaultValue = false)]
		public virtual Guid LinkedObjectInstanceGuid { get; set; }

		#region Non-serialized

		/// <summary>
		/// Not a DataMember, so it is never serialized; it is built on each read from the two ints,
		/// for example width 800 and height 600 give Size(800, 600).
		/// </summary>
		public Size ViewAreaSize => new Size(ViewAreaWidth, ViewAreaHeight);

		#endregion //Non-serialized
	}
}
