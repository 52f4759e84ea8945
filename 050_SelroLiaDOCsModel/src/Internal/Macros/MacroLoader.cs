/*
 * Holds a shared MacroManager and loads macro assemblies from raw bytes into whichever AppDomain
 * this remotable loader lives in.
 */
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;

namespace SelroLia.DOCs.Model.Internal.Macros
{
    internal class MacroLoader : MarshalByRefObject
	{
		private static MacroManager _manager;
		private static readonly object _syncRoot = new object();

        public static MacroManager Manager
        {
            get
            {
				lock (_syncRoot)
				{
					// In the domain named DOCsMacros no manager is created here, so Manager
					// returns null until SetManager supplies one.
					if (_manager == null && AppDomain.CurrentDomain.FriendlyName != "DOCsMacros")
					{
						_manager = new MacroManager();
					}

					return _manager;
				}
            }
		}

		public void SetManager(MacroManager manager)
		{
			lock (_syncRoot)
			{
				_manager = manager;
			}
		}
		
		public MacroRefObj Load(Guid guid, byte[] rawAssembly, byte[] rawSymbols)
		{
			return new MacroRefObj(AppDomain.CurrentDomain.Load(rawAssembly, rawSymbols), guid);
		}

		public override object InitializeLifetimeService()
		{
			// A null lease means the remoting lease never expires, so remote callers keep reaching
			// this instance.
			return null;
		}
	}
}
