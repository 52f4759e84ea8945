/*
 * Holds reflection handles that the WCF client builders share. It covers member names looked up by
 * string, the open generic client base types, and parallel arrays of constructor parameter types
 * and names. It also holds constructors and methods already resolved on InstanceContext,
 * WcfClientCallback, IContextChannel, WcfUtils and ICommunicationObject. Everything is resolved
 * once, when the class is first used, so a First or index lookup that matches nothing throws at
 * type initialization, while a GetMethod that matches nothing leaves null.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.WCF.Communication;

namespace SelroLia.DOCs.WCF.Formatters
{
    static class ClientBuilderTypes
    {
        public const string NativeClient_Name = "_nativeClient";
        public const string NativeCallback_Name = "_nativeCallback";
        public const string Channel_Name = "_channel";
        /// <summary>
        /// Names the getter of the InnerChannel property as reflection sees it, not a field.
        /// </summary>
        public const string InnerChannel_Name = "get_InnerChannel";

        /// <summary>
        /// These are open generic definitions, and the envelope builder closes them over the
        /// service interface with MakeGenericType.
        /// </summary>
        public static readonly Type ClientBaseType = typeof(ClientBase<>);
        public static readonly Type DuplexClientBaseType = typeof(DuplexClientBase<>);

        /// <summary>
        /// Each Type array pairs by index with the name array that follows it, so the two must keep
        /// the same length and order. The envelope builder uses them for its own constructor
        /// signature and to find the matching base constructor.
        /// </summary>
        public static readonly Type[] ClientCtorTypes = { typeof(Binding), typeof(EndpointAddress) };
        public static readonly String[] ClientCtorNames = { "binding", "remoteAddress" };

        public static readonly Type[] DuplexClientCtorTypes = { typeof(InstanceContext), typeof(Binding), typeof(EndpointAddress) };
        public static readonly String[] DuplexClientCtorNames = { "context", "binding", "remoteAddress" };

        public static readonly Type IWcfClientType = typeof(IWcfClient);
        public static readonly Type WcfClientCallbackType = typeof(WcfClientCallback);
        public static readonly Type InstanceContextType = typeof(InstanceContext);

        /// <summary>
        /// Follows the same index pairing as the arrays above, with a leading ClientSettings
        /// parameter.
        /// </summary>
        public static readonly Type[] ClientCtorBindingTypes = { typeof(ClientSettings), typeof(Binding), typeof(EndpointAddress) };
        public static readonly String[] ClientCtorBindingNames = { "settings", "binding", "remoteAddress" };
        public static readonly Type ServiceEndpointType = typeof(ServiceEndpoint);

        public static readonly Type ClientFormatterType = typeof(ClientFormatter<>);
        public static readonly Type WcfClientChannelType = typeof(WcfClientChannel<>);

        /// <summary>
        /// Picks the public constructor whose first parameter is Object. Reading GetParameters()[0]
        /// assumes every public constructor scanned before the match has at least one parameter.
        /// </summary>
        public static readonly ConstructorInfo InstanceContext_Constructor = typeof(InstanceContext).GetConstructors().First(c => c.GetParameters()[0].ParameterType == typeof(Object));
        /// <summary>
        /// Takes element 0 of the non-public instance constructors, so it points at the intended
        /// one only while WcfClientCallback declares a single such constructor.
        /// </summary>
        public static readonly ConstructorInfo WcfClientCallback_Constructor = typeof(WcfClientCallback).GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)[0];
        public static readonly MethodInfo WcfClientCallback_AppendPart_Method = typeof(WcfClientCallback).GetMethod(nameof(WcfClientCallback.AppendPart), BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// This is the getter of IContextChannel.OperationTimeout, found by its reflected accessor
        /// name.
        /// </summary>
        public static readonly MethodInfo IContextChannel_GetOperationTimeout_Method = typeof(IContextChannel).GetMethod("get_OperationTimeout");
        public static readonly MethodInfo WcfUtils_SetOperationTimeout_Method = typeof(WcfUtils).GetMethod(nameof(WcfUtils.SetOperationTimeout));
        public static readonly MethodInfo WcfUtils_GetEndpointAddress_Method = typeof(WcfUtils).GetMethod(nameof(WcfUtils.GetEndpointAddress));
        public static readonly MethodInfo WcfUtils_GetState_Method = typeof(WcfUtils).GetMethod(nameof(WcfUtils.GetState));
        public static readonly MethodInfo WcfUtils_IsConnected_Method = typeof(WcfUtils).GetMethod(nameof(WcfUtils.IsConnected));
        public static readonly MethodInfo WcfUtils_Close_Method = typeof(WcfUtils).GetMethod(nameof(WcfUtils.Close));

        /// <summary>
        /// ICommunicationObject has both Open() and Open(TimeSpan), and the filter selects the
        /// parameterless one.
        /// </summary>
        public static readonly MethodInfo ICommunicationObject_Open_Method = typeof(ICommunicationObject).GetMethods().First(m => m.Name == "Open" && m.GetParameters().Length == 0);
    }
}
