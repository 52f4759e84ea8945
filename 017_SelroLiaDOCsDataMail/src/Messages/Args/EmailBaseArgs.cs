using ChilkatExt.Imap;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Streaming;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail.Messages.Args
{
	// <summary>
	// Базовый класс для передачи аргументов из основного потока для его синхронизации
	// </summary>
	public abstract class EmailBaseArgs
	{
		/// <summary>
		/// Flags shared between the caller and the background worker; the worker reads them to
		/// pause or stop.
		/// </summary>
		public bool Paused { get; set; }
		public bool IsCancellationRequested { get; set; }
		public EmailErrorType Error { get; set; }

		/// <summary>
		/// Hash depends on element order: for {1, 2} it is (17*23+1)*23+2 = 9018, and for {2, 1} it
		/// is 9017.
		/// </summary>
		protected static int GetArrayHashCode(int[] array)
		{
			// A null array hashes to 0, so it collides with other null parts on XOR.
			if (array == null)
				return 0;

			// Смотри: http://stackoverflow.com/questions/15148031/public-override-int-gethashcode

			var result = 17;

			foreach (var item in array)
			{
				// int arithmetic here is unchecked by default, so large arrays wrap around instead
				// of throwing.
				result = result * 23 + item.GetHashCode();
			}

			return result;
		}
	}
}
