// Stand-in for the GssKerberos library (GSS-API Kerberos wrapper): only the members 045 calls,
// over the system's MIT GSS-API (libgssapi_krb5.so.2). The client takes its credentials as GSS-API
// does (the credential cache KRB5CCNAME, or the client keytab KRB5_CLIENT_KTNAME), the server
// accepts with the keytab KRB5_KTNAME; krb5.conf (KRB5_CONFIG) names the realm's KDC. No Windows
// SID is carried (WindowsUserSid stays empty).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GssKerberos.Gss
{
	public sealed class GssClient : IDisposable
	{
		private IntPtr _context;
		private IntPtr _target;

		public GssClient(string principal)
		{
			Principal = principal;
			_target = GssApi.ImportName(principal);
		}

		public string Principal { get; }

		public bool Completed { get; private set; }

		/// <summary>
		/// One step of the exchange: the server's last token in (null at first), the token for the
		/// server out.
		/// </summary>
		public byte[] Initiate(byte[] token)
		{
			using (var input = new GssApi.InputBuffer(token))
			{
				var output = default(GssApi.Buffer);
				uint major = GssApi.gss_init_sec_context(out uint minor, IntPtr.Zero, ref _context, _target, IntPtr.Zero,
					GssApi.MutualFlag, 0, IntPtr.Zero, ref input.Buffer, IntPtr.Zero, ref output, out _, IntPtr.Zero);
				GssApi.Check(major, minor, "gss_init_sec_context");
				Completed = major == GssApi.Complete;
				return GssApi.Take(ref output);
			}
		}

		public void Dispose()
		{
			GssApi.DeleteContext(ref _context);
			GssApi.ReleaseName(ref _target);
		}
	}

	public sealed class GssServer : IDisposable
	{
		private IntPtr _context;

		public bool Completed { get; private set; }

		public string Principal { get; private set; }

		public string WindowsUserSid { get; private set; }

		/// <summary>
		/// One step of the exchange: the client's token in, the token for the client out; once
		/// complete, Principal names the client.
		/// </summary>
		public byte[] Accept(byte[] token)
		{
			using (var input = new GssApi.InputBuffer(token))
			{
				var output = default(GssApi.Buffer);
				IntPtr source = IntPtr.Zero;
				uint major = GssApi.gss_accept_sec_context(out uint minor, ref _context, IntPtr.Zero, ref input.Buffer, IntPtr.Zero,
					ref source, IntPtr.Zero, ref output, out _, IntPtr.Zero, IntPtr.Zero);
				try
				{
					GssApi.Check(major, minor, "gss_accept_sec_context");
					Completed = major == GssApi.Complete;
					if (Completed)
						Principal = GssApi.DisplayName(source);
					return GssApi.Take(ref output);
				}
				finally
				{
					GssApi.ReleaseName(ref source);
				}
			}
		}

		public void Dispose()
		{
			GssApi.DeleteContext(ref _context);
		}
	}

	/// <summary>
	/// The GSS-API calls (RFC 2744) of libgssapi_krb5.
	/// </summary>
	internal static class GssApi
	{
		private const string Library = "libgssapi_krb5.so.2";

		public const uint Complete = 0;
		public const uint ContinueNeeded = 1;
		public const uint MutualFlag = 2;

		[StructLayout(LayoutKind.Sequential)]
		public struct Buffer
		{
			public UIntPtr Length;
			public IntPtr Value;
		}

		/// <summary>
		/// A token handed to GSS-API, pinned while the call runs.
		/// </summary>
		public sealed class InputBuffer : IDisposable
		{
			private GCHandle _handle;
			public Buffer Buffer;

			public InputBuffer(byte[] bytes)
			{
				if (bytes == null || bytes.Length == 0)
					return;
				_handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
				Buffer = new Buffer { Length = (UIntPtr)bytes.Length, Value = _handle.AddrOfPinnedObject() };
			}

			public void Dispose()
			{
				if (_handle.IsAllocated)
					_handle.Free();
			}
		}

		[DllImport(Library)]
		public static extern uint gss_import_name(out uint minor, ref Buffer name, IntPtr nameType, out IntPtr output);

		[DllImport(Library)]
		public static extern uint gss_init_sec_context(out uint minor, IntPtr credential, ref IntPtr context, IntPtr target, IntPtr mechanism,
			uint flags, uint time, IntPtr bindings, ref Buffer input, IntPtr actualMechanism, ref Buffer output, out uint returnFlags, IntPtr timeReceived);

		[DllImport(Library)]
		public static extern uint gss_accept_sec_context(out uint minor, ref IntPtr context, IntPtr credential, ref Buffer input, IntPtr bindings,
			ref IntPtr source, IntPtr mechanism, ref Buffer output, out uint returnFlags, IntPtr timeReceived, IntPtr delegated);

		[DllImport(Library)]
		private static extern uint gss_display_name(out uint minor, IntPtr name, ref Buffer output, IntPtr nameType);

		[DllImport(Library)]
		private static extern uint gss_display_status(out uint minor, uint status, int statusType, IntPtr mechanism, ref uint messageContext, ref Buffer output);

		[DllImport(Library)]
		private static extern uint gss_release_buffer(out uint minor, ref Buffer buffer);

		[DllImport(Library)]
		private static extern uint gss_release_name(out uint minor, ref IntPtr name);

		[DllImport(Library)]
		private static extern uint gss_delete_sec_context(out uint minor, ref IntPtr context, IntPtr output);

		/// <summary>
		/// A principal name as Kerberos reads it ("service/host@REALM").
		/// </summary>
		public static IntPtr ImportName(string name)
		{
			using (var input = new InputBuffer(Encoding.UTF8.GetBytes(name)))
			{
				uint major = gss_import_name(out uint minor, ref input.Buffer, IntPtr.Zero, out IntPtr output);
				Check(major, minor, "gss_import_name");
				return output;
			}
		}

		public static string DisplayName(IntPtr name)
		{
			var output = default(Buffer);
			Check(gss_display_name(out uint minor, name, ref output, IntPtr.Zero), minor, "gss_display_name");
			return Encoding.UTF8.GetString(Take(ref output));
		}

		/// <summary>
		/// The bytes of a buffer GSS-API filled, which is then released.
		/// </summary>
		public static byte[] Take(ref Buffer buffer)
		{
			if (buffer.Value == IntPtr.Zero)
				return Array.Empty<byte>();
			var bytes = new byte[(int)buffer.Length];
			Marshal.Copy(buffer.Value, bytes, 0, bytes.Length);
			gss_release_buffer(out _, ref buffer);
			return bytes;
		}

		public static void ReleaseName(ref IntPtr name)
		{
			if (name != IntPtr.Zero)
				gss_release_name(out _, ref name);
		}

		public static void DeleteContext(ref IntPtr context)
		{
			if (context != IntPtr.Zero)
				gss_delete_sec_context(out _, ref context, IntPtr.Zero);
		}

		/// <summary>
		/// A failed call throws with GSS-API's own words for its major and minor status.
		/// </summary>
		public static void Check(uint major, uint minor, string call)
		{
			if ((major & 0xFFFF0000) == 0)
				return;
			throw new InvalidOperationException(call + ": " + Status(major, 1) + " (" + Status(minor, 2) + ")");
		}

		private static string Status(uint status, int type)
		{
			var text = new StringBuilder();
			uint messageContext = 0;
			do
			{
				var output = default(Buffer);
				if (gss_display_status(out _, status, type, IntPtr.Zero, ref messageContext, ref output) != Complete)
					break;
				text.Append(text.Length > 0 ? "; " : string.Empty).Append(Encoding.UTF8.GetString(Take(ref output)));
			}
			while (messageContext != 0);
			return text.ToString();
		}
	}
}
