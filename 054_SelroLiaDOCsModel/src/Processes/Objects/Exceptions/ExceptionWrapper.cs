/*
 * Turns an exception into a tree of plain strings that XmlSerializer can carry across the server
 * boundary. The constructors copy the help link, message, source, stack trace and type name, plus
 * an optional code fragment and optional XML-serialized extended data. They also wrap inner,
 * aggregate and linked exceptions recursively with the same connection. Connection is not
 * serialized, so after deserializing the root, OnDeserialized must be called to put the connection
 * back on every node. ToString renders the whole tree as a readable report through the recursive
 * BuildToString.
 */
#region Usings

using System;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Procedures;

using Strings = SelroLia.DOCs.Model.Processes.Resources.Strings;

#endregion Usings

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	/// <summary>
	/// Класс-обертка для <see cref="Exception"/>, для удаленного взаимодействия на уровне сервера.
	/// </summary>
	[Serializable]
	public class ExceptionWrapper
	{
		/// <summary>
		/// Backing fields for the string properties. Each getter replaces null with an empty string
		/// on first read, so these properties never return null.
		/// </summary>
		private String _helpLink;
		private String _message;
		private String _source;
		private String _stackTrace;
		private String _codeFragment;
		private String _exceptionType;
		private String _extendedData;
		private String _dataType;

		/// <summary>
		/// Parameterless constructor needed by XmlSerializer. It leaves Connection null until
		/// OnDeserialized is called.
		/// </summary>
		public ExceptionWrapper()
		{
		}

		#region Constructors

		/// <summary>
		/// Chains to the two-argument constructor first, so the connection check and exception
		/// copying run before the process data is added. Names take the form "&lt;object&gt; [Guid:
		/// &lt;guid&gt;]". A null process leaves both names null, and a null StorageProcedure
		/// leaves only ProcedureName null.
		/// </summary>
		public ExceptionWrapper(ServerConnection connection, ProcessReferenceObject process, Exception exception)
			: this(connection, exception)
		{
			if (process != null)
			{
				ProcessName = $"{process} [Guid: {process.Guid}]";

				ProcedureReferenceObject procedure = process.StorageProcedure;
				if (procedure != null)
				{
					ProcedureName = $"{procedure} [Guid: {procedure.Guid}]";
				}
			}
		}

		public ExceptionWrapper(ServerConnection connection, Exception exception)
		{
			// The connection is required even when the exception is null, because nested wrappers
			// and extended-data serialization reuse it.
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));

			// A null exception gives a wrapper with only Connection set, and all its string
			// properties read as empty.
			if (exception == null)
			{
				return;
			}

			HelpLink = exception.HelpLink;
			// For an AggregateException only InnerExceptions is filled and InnerException stays
			// null. BuildToString also prefers InnerExceptions when both are set.
			if (exception is AggregateException aggregateException)
			{
				InnerExceptions = new ExceptionWrapper[aggregateException.InnerExceptions.Count];
				for (Int32 i = 0; i < aggregateException.InnerExceptions.Count; i++)
				{
					InnerExceptions[i] = new ExceptionWrapper(connection, aggregateException.InnerExceptions[i]);
				}
			}
			else if (exception.InnerException != null)
			{
				InnerException = new ExceptionWrapper(connection, exception.InnerException);
			}

			Message = exception.Message;
			Source = exception.Source;
			StackTrace = exception.StackTrace;
			// If the key is missing or its value is not a string, "as" yields null, which the
			// getter later reports as empty.
			CodeFragment = exception.Data[ExceptionHelper.CodeFragmentKey] as String;
			// GetExceptionType passes this stored name back to Type.GetType.
			ExceptionType = StringsHelper.GetTypeName(exception.GetType());
			IsInfo = exception is ISupportInfoException;

			if (exception is ISupportLinkedExceptions supportLinkedExceptions)
			{
				// The exception itself is filtered out of its own linked list. Wrapping it again
				// would re-enter this constructor and recurse without end.
				LinkedExceptions = supportLinkedExceptions.LinkedExceptions
					.Where(o => o != exception)
					.Select(o => new ExceptionWrapper(connection, o))
					.ToArray();
			}

			if (exception is ISupportExtendedData supportExtendedData)
			{
				// Serialized with its runtime type. DataType records that type's name so the XML
				// can be read back into the same type. Null data leaves both properties empty.
				Object data = supportExtendedData.GetExtendedData();
				if (data != null)
				{
					Type dataType = data.GetType();
					ExtendedData = XmlSerializerManager.Serialize(data, dataType, connection);
					DataType = StringsHelper.GetTypeName(dataType);
				}
			}
		}

		#endregion Constructors

		#region Persistent Properties and Fields

		/// <summary>
		/// Excluded from XML; restored by OnDeserialized.
		/// </summary>
		[XmlIgnore]
		public ServerConnection Connection { get; private set; }

		/// <summary>
		/// With DefaultValue(""), XmlSerializer omits the attribute when the value is empty. Since
		/// the getter maps null to empty, an unset value is never written.
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public String HelpLink
		{
			get => _helpLink ?? (_helpLink = String.Empty);
			set => _helpLink = value;
		}

		[XmlAttribute]
		[DefaultValue("")]
		public String Message
		{
			get => _message ?? (_message = String.Empty);
			set => _message = value;
		}

		[XmlAttribute]
		[DefaultValue("")]
		public String Source
		{
			get => _source ?? (_source = String.Empty);
			set => _source = value;
		}

		[XmlAttribute]
		[DefaultValue("")]
		public String StackTrace
		{
			get => _stackTrace ?? (_stackTrace = String.Empty);
			set => _stackTrace = value;
		}

		[XmlAttribute]
		[DefaultValue("")]
		public String CodeFragment
		{
			get => _codeFragment ?? (_codeFragment = String.Empty);
			set => _codeFragment = value;
		}

		[XmlAttribute]
		[DefaultValue("")]
		public String ExceptionType
		{
			get => _exceptionType ?? (_exceptionType = String.Empty);
			set => _exceptionType = value;
		}

		[XmlAttribute]
		[DefaultValue("")]
		public String ExtendedData
		{
			get => _extendedData ?? (_extendedData = String.Empty);
			set => _extendedData = value;
		}

		[XmlAttribute]
		[DefaultValue("")]
		public String DataType
		{
			get => _dataType ?? (_dataType = String.Empty);
			set => _dataType = value;
		}

		/// <summary>
		/// Unlike the properties above, these two may be null. ToString checks them with
		/// IsNullOrEmpty.
		/// </summary>
		[XmlAttribute]
		public String ProcessName { get; set; }

		[XmlAttribute]
		public String ProcedureName { get; set; }

		[XmlAttribute]
		public Boolean IsInfo { get; set; }

		/// <summary>
		/// Written as a nested element. The constructor sets it only for non-aggregate exceptions
		/// that have an inner exception.
		/// </summary>
		public ExceptionWrapper InnerException { get; set; }

		/// <summary>
		/// Each array item is written as an element named InnerException or LinkedException.
		/// </summary>
		[XmlArray]
		[XmlArrayItem("InnerException")]
		public ExceptionWrapper[] InnerExceptions { get; set; }

		[XmlArray]
		[XmlArrayItem("LinkedException")]
		public ExceptionWrapper[] LinkedExceptions { get; set; }

		#endregion Persistent Properties and Fields

		#region Methods

		/// <summary>
		/// Возвращает тип произошедшей ошибки.
		/// </summary>
		public Type GetExceptionType()
		{
			// Passing false means an unresolvable name gives null instead of throwing, for example
			// when the type's assembly is not loaded on this side.
			return Type.GetType(ExceptionType, false);
		}

		/// <summary>
		/// Walks the same three child collections the constructor fills (inner, aggregate inner,
		/// linked), because Connection is XmlIgnore and comes back null on every deserialized node.
		/// </summary>
		internal void OnDeserialized(ServerConnection connection)
		{
			Connection = connection;

			InnerException?.OnDeserialized(connection);

			if (InnerExceptions != null)
			{
				foreach (ExceptionWrapper exception in InnerExceptions)
				{
					exception.OnDeserialized(connection);
				}
			}

			if (LinkedExceptions != null)
			{
				foreach (ExceptionWrapper exception in LinkedExceptions)
				{
					exception.OnDeserialized(connection);
				}
			}
		}

		#endregion Methods

		#region String

		public override String ToString()
		{
			String header;
			// If either name is present, the formatted header is used, with "{null}" standing in
			// for the missing one. Otherwise the generic header is used.
			if (!String.IsNullOrEmpty(ProcessName) || !String.IsNullOrEmpty(ProcedureName))
			{
				header = String.Format(Strings.Texts.ExceptionWrapper_MasterGroupFormat,
					String.IsNullOrEmpty(ProcessName) ? "{null}" : ProcessName,
					String.IsNullOrEmpty(ProcedureName) ? "{null}" : ProcedureName);
			}
			else
			{
				header = Strings.Texts.ExceptionWrapper_MasterGroup;
			}

			return BuildToString(header);
		}

		/// <summary>
		/// The message line is always written. The type, source, stack trace, code fragment and
		/// help link sections are added only when non-empty, each after two blank lines. Nested
		/// wrappers are rendered by recursive calls, each with its own header.
		/// </summary>
		private String BuildToString(String header)
		{
			StringBuilder stringBuilder = CacheStringBuilder.GetBuilder();
			stringBuilder.AppendLine(header)
				.AppendLine()
				.AppendLine(String.Format(Strings.Texts.ExceptionWrapper_Message_format, Message));

			if (ExceptionType.Length > 0)
			{
				stringBuilder.AppendLine()
					.AppendLine()
					.AppendLine(String.Format(Strings.Texts.ExceptionWrapper_ExceptionType_format, ExceptionType));
			}

			if (Source.Length > 0)
			{
				stringBuilder.AppendLine()
					.AppendLine()
					.AppendLine(String.Format(Strings.Texts.ExceptionWrapper_Source_format, Source));
			}

			if (StackTrace.Length > 0)
			{
				stringBuilder.AppendLine()
					.AppendLine()
					.AppendLine(String.Format(Strings.Texts.ExceptionWrapper_StackTrace_format, StackTrace));
			}

			if (CodeFragment.Length > 0)
			{
				stringBuilder.AppendLine()
					.AppendLine()
					.AppendLine(String.Format(Strings.Texts.ExceptionWrapper_CodeFragment_format, CodeFragment));
			}

			if (HelpLink.Length > 0)
			{
				stringBuilder.AppendLine()
					.AppendLine()
					.AppendLine(String.Format(Strings.Texts.ExceptionWrapper_HelpLink_format, HelpLink));
			}

			// Aggregate children get numbered headers starting at 1: with three inner exceptions
			// the headers are "<group> 1", "<group> 2" and "<group> 3".
			if (!InnerExceptions.IsNullOrEmpty())
			{
				stringBuilder.AppendLine().AppendLine().AppendLine();
				for (Int32 i = 0; i < InnerExceptions.Length; i++)
				{
					ExceptionWrapper exception = InnerExceptions[i];
					stringBuilder
						.Append(exception.BuildToString(String.Format("{0} {1}",
							Strings.Texts.ExceptionWrapper_InnerExceptionGroup, i + 1)))
						.AppendLine();
				}
			}
			else if (InnerException != null)
			{
				// A single inner exception gets the group header without a number.
				stringBuilder.AppendLine().AppendLine().AppendLine()
					.Append(InnerException.BuildToString(Strings.Texts.ExceptionWrapper_InnerExceptionGroup));
			}

			if (!LinkedExceptions.IsNullOrEmpty())
			{
				// The linked-group header is written once. Each linked wrapper is then rendered
				// with an empty header, so its section begins with an empty line where the header
				// would be.
				stringBuilder.AppendLine().AppendLine().AppendLine()
					.Append(Strings.Texts.ExceptionWrapper_LinkedExceptionGroup);
				foreach (ExceptionWrapper exception in LinkedExceptions)
				{
					stringBuilder.Append(exception.BuildToString(String.Empty)).AppendLine();
				}
			}

			return CacheStringBuilder.GetString(stringBuilder);
		}

		#endregion String
	}
}
