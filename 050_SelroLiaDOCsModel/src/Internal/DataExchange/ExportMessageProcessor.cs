/*
 * Writes export data, arriving as a series of part messages, to a file, to a stream the caller
 * supplies, or to a single part inside an OPC package, and reports progress as it goes. Create
 * picks or opens the target stream and stores any stream or package it opens on the
 * ExportProcessor. It then returns either a plain writer or the binary subclass. If opening fails,
 * Create sets ServerCallbackCriticalError and returns null. Process writes each message, records
 * an error and returns false if the write throws, and otherwise passes the message counters to the
 * processor's callback, whose answer it returns. The binary variant inverts every byte and puts a
 * marker in front of the first part only.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Utils;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.DataExchange
{
	internal class ExportMessageProcessor
	{
		private const string _packageRelationshipType = "http://schemas.microsoft.com/opc/2006/sample/document";
		//-----------------------------------------------------------------

		public static readonly Uri ContentPartUri = PackageHelper.CreateRelativeUri( "Content.ddx" );
		//-----------------------------------------------------------------

		private readonly ExportProcessor _processor;
		/// <summary>
		/// The field is protected so the binary subclass can write its transformed buffer straight
		/// to the stream.
		/// </summary>
		protected readonly Stream _stream;
		//-----------------------------------------------------------------

		public ExportMessageProcessor( ExportProcessor processor, Stream stream )
		{
			_processor = processor;
			_stream = stream;
		}
		//-----------------------------------------------------------------

		public static ExportMessageProcessor Create( ExportProcessor processor )
		{
			var stream = processor.DataStream;

			// This is worked out before any stream is opened, so the binary marker is written only
			// when this code creates the file itself. A stream supplied by the caller gets no
			// marker.
			var needAddBinaryHeader = processor.BinaryFormat && stream == null;

			if( stream == null )
			{
				try
				{
					stream = CreateStream( processor );
				}
				catch
				{
					// Any failure while creating the directory, the file or the package becomes
					// one error message naming the file, and the caller receives null instead of a
					// writer.
					processor.ServerCallbackCriticalError = string.Format( Messages.CreateFileError, processor.FileName );
					return null;
				}
			}
			else if( processor.FolderName == null && processor.UsePackage )
			{
				// A caller's stream is wrapped in a package only when no folder name is set. The
				// writer then writes to the content part's stream, not to the caller's stream
				// directly.
				stream = CreatePackage( processor, Package.Open( stream, FileMode.Create, FileAccess.ReadWrite ) );
			}

			if( processor.BinaryFormat == false )
			{
				return new ExportMessageProcessor( processor, stream );
			}
			else
			{
				return new BinaryExportMessageProcessor( processor, stream, needAddBinaryHeader );
			}
		}
		//-----------------------------------------------------------------

		public bool Process( ExportPartMessage message )
		{
			try
			{
				Write( message );
			}
			catch
			{
				_processor.ServerCallbackCriticalError = string.Format( Messages.WriteFileError, _processor.FileName );
				return false;
			}

			// Only reference parts that carry names produce text. The result is a heading, then
			// each name, then an empty string; for the names A and B it is heading, A, B, empty.
			// Every other message passes null.
			var messages = message.ObjectNameType == ExportPartObjectNames.References && !message.ObjectNames.IsNullOrEmpty()
				? new[] { Texts.ReferencesToExport }.Concat( message.ObjectNames ).Concat( new[] { string.Empty } ).ToArray()
				: null;

			return SendCallbackMessages( message, messages );
		}
		//-----------------------------------------------------------------

		private bool SendCallbackMessages( ExportPartMessage message, string[] messages )
		{
			if( _processor.Callback != null )
			{
				// When the callback has to run on another thread, it is invoked there
				// synchronously through ISynchronizeInvoke, and its boxed bool is unboxed.
				if( _processor.SynchronizeInvoke?.InvokeRequired == true )
				{
					return (bool)_processor.SynchronizeInvoke.Invoke( _processor.Callback, new object[]
					{
						messages,
						message.Counter,
						message.TotalCount,
					} );
				}

				return _processor.Callback( messages, message.Counter, message.TotalCount );
			}

			// With no callback set, export always continues.
			return true;
		}
		//-----------------------------------------------------------------

		protected virtual void Write( ExportPartMessage message )
		{
			var bytes = message.StreamPart;
			// Only the slice described by the ArraySegment is written, not the whole backing
			// array.
			_stream.Write( bytes.Array, bytes.Offset, bytes.Count );
		}
		//-----------------------------------------------------------------

		private static Stream CreateStream( ExportProcessor processor )
		{
			var path = PathHelper.GetLongPath( processor.FileName, throwException: false );
			var directory = new DirectoryInfo( Path.GetDirectoryName( path ) );
			if( directory.Exists == false )
			{
				directory.Create();
			}

			// The stream that is opened is also stored in the processor's DataStream, so later
			// code can reach the same stream.
			return processor.DataStream = processor.UsePackage
				? CreatePackage( processor, Package.Open( path, FileMode.Create, FileAccess.ReadWrite, FileShare.None ) )
				: new FileStream( path, FileMode.Create, FileAccess.Write, FileShare.None );
		}
		//-----------------------------------------------------------------

		private static Stream CreatePackage( ExportProcessor processor, Package package )
		{
			// The package is kept on the processor; a null package throws before anything is
			// created.
			processor.PackageFile = package ?? throw new ArgumentNullException( nameof( package ) );

			// All content goes into one part at Content.ddx, typed text/xml and compressed at the
			// maximum level. A package-level relationship of the fixed type points readers to that
			// part.
			var stream = package.CreatePart( ContentPartUri, "text/xml", CompressionOption.Maximum ).GetStream();

			package.CreateRelationship( ContentPartUri, TargetMode.Internal, _packageRelationshipType );

			return stream;
		}
		//-----------------------------------------------------------------
	}

	internal sealed class BinaryExportMessageProcessor : ExportMessageProcessor
	{
		private readonly byte[] _header;
		private bool _writeHeader = true;

		public BinaryExportMessageProcessor( ExportProcessor processor, Stream stream, bool needAddBinaryHeader )
			: base( processor, stream )
		{
			// Without the flag the header is an empty array, so the first write adds nothing in
			// front of the data.
			_header = needAddBinaryHeader ? DataExchangeManager.BinaryFormatMarker : Array.Empty<byte>();
		}

		protected override void Write( ExportPartMessage message )
		{
			// The header length is counted only on the first write; every later buffer holds just
			// the payload.
			var headerLength = _writeHeader ? _header.Length : 0;
			var bytes = new byte[ headerLength + message.StreamPart.Count ];

			if( _writeHeader )
			{
				_writeHeader = false;

				_header.CopyTo( bytes, 0 );
			}

			for( var i = 0; i < message.StreamPart.Count; ++i )
			{
				// Each payload byte is bitwise complemented, so 0x0F becomes 0xF0; applying the
				// complement again gives back the original byte.
				bytes[ headerLength + i ] = (byte)~message.StreamPart.Array[ message.StreamPart.Offset + i ];
			}

			// On the first write, the header and the inverted payload go out together in one Write
			// call.
			_stream.Write( bytes, 0, bytes.Length );

			_writeHeader = false;
		}
	}
}
