/*
 * Adds WCF contract attributes to types and methods generated with Reflection.Emit. The static
 * constructor looks up the needed constructors and properties of ServiceContractAttribute,
 * CallbackBehaviorAttribute, OperationContractAttribute and FaultContractAttribute once. The
 * TypeBuilder and MethodBuilder extension methods then either build a CustomAttributeBuilder from
 * those cached members with per-call values, or attach a builder prepared in advance. No state
 * changes after the static constructor, so the helpers can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.ServiceModel;

using SelroLia.DOCs.RPC.Errors;
using SelroLia.DOCs.RPC.Services;

using TransferMode = SelroLia.DOCs.RPC.Services.TransferMode;

namespace SelroLia.DOCs.WCF.Formatters
{
    static class BuilderExtensions
    {
        #region Ctor

        static readonly ConstructorInfo _serviceContractCtor;
        static readonly PropertyInfo _serviceContract_Name;
        static readonly PropertyInfo _serviceContract_Namespace;
        static readonly PropertyInfo _serviceContract_SessionMode;
        static readonly PropertyInfo _serviceContract_CallbackContract;

        static readonly ConstructorInfo _callbackBehaviorCtor;
        static readonly PropertyInfo _callbackBehavior_ConcurrencyMode;
        static readonly PropertyInfo _callbackBehavior_maxItemsInObjectGraph;

        static readonly ConstructorInfo _operationContractCtor;
        static readonly PropertyInfo _operationContract_Name;
        /// <summary>
        /// These three builders carry no per-call values, so a single instance of each is attached
        /// to every method that needs it.
        /// </summary>
        static readonly CustomAttributeBuilder _operationContractBuilder;
        static readonly CustomAttributeBuilder _isOneWayOperationContractBuilder;
        static readonly CustomAttributeBuilder _faultContractBuilder;

        static BuilderExtensions()
        {
            // GetConstructors()[0] takes the first public constructor; ServiceContractAttribute,
            // CallbackBehaviorAttribute and OperationContractAttribute each have only a
            // parameterless one, which matches the empty argument arrays used below.
            _serviceContractCtor = typeof(ServiceContractAttribute).GetConstructors()[0];
            _serviceContract_Name = typeof(ServiceContractAttribute).GetProperty("Name");
            _serviceContract_Namespace = typeof(ServiceContractAttribute).GetProperty("Namespace");
            _serviceContract_SessionMode = typeof(ServiceContractAttribute).GetProperty("SessionMode");
            _serviceContract_CallbackContract = typeof(ServiceContractAttribute).GetProperty("CallbackContract");

            _callbackBehaviorCtor = typeof(CallbackBehaviorAttribute).GetConstructors()[0];
            _callbackBehavior_ConcurrencyMode = typeof(CallbackBehaviorAttribute).GetProperty("ConcurrencyMode");
            _callbackBehavior_maxItemsInObjectGraph = typeof(CallbackBehaviorAttribute).GetProperty("MaxItemsInObjectGraph");

            _operationContractCtor = typeof(OperationContractAttribute).GetConstructors()[0];
            _operationContract_Name = typeof(OperationContractAttribute).GetProperty("Name");

            var operationContractType = typeof(OperationContractAttribute);
            var faultContractType = typeof(FaultContractAttribute);
            var isOneWayProperty = operationContractType.GetProperty("IsOneWay");

            _operationContractBuilder = new CustomAttributeBuilder(operationContractType.GetConstructors()[0], Array.Empty<Object>());
            // Same parameterless constructor as the plain operation builder, plus the named
            // property IsOneWay set to true.
            _isOneWayOperationContractBuilder = new CustomAttributeBuilder(operationContractType.GetConstructors()[0], Array.Empty<Object>(), new PropertyInfo[] { isOneWayProperty }, new Object[] { true });

            var ctorFault = faultContractType.GetConstructors()[0];
            // FaultContractAttribute's constructor takes the fault detail type, so every method
            // marked by SetFaultContract declares ServiceError as its fault type.
            object[] param = new[] { typeof(ServiceError) };
            _faultContractBuilder = new CustomAttributeBuilder(ctorFault, param);

            #endregion
        }

        /// <summary>
        /// Устанавливает контракт сервиса.
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="name"></param>
        /// <param name="transfer"></param>
        /// <param name="callbackInterfaceType"></param>
        public static void SetServiceContract(this TypeBuilder builder, String name, TransferMode transfer, Type callbackInterfaceType)
        {
            // Buffered transfer requires a session; any other TransferMode value only allows one.
            // For example, Buffered gives SessionMode.Required.
            SessionMode sessionMode = transfer == TransferMode.Buffered ? SessionMode.Required : SessionMode.Allowed;

            // The property array and value array are matched by position, so both must keep the
            // same order and length; the namespace is fixed for every generated contract.
            builder.SetCustomAttribute(new CustomAttributeBuilder(_serviceContractCtor, Array.Empty<Object>(),
                new PropertyInfo[] { _serviceContract_Name, _serviceContract_Namespace, _serviceContract_SessionMode, _serviceContract_CallbackContract },
                new Object[] { name, "http://SelroLiaDOCs", sessionMode, callbackInterfaceType }));
        }

        /// <summary>
        /// Устанавливает поведение обратного вызова на уровне службы.
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="info"></param>
        public static void SetCallbackBehavior(this TypeBuilder builder, ServiceInfo info)
        {
            // Casting to object makes the null test a plain reference comparison that bypasses any
            // == operator ServiceInfo might define.
            if ((object)info == null)
                throw new ArgumentNullException(nameof(info));

            // Parallel lists let the ConcurrencyMode entry be left out, while keeping each
            // property next to its value by index.
            var properties = new List<PropertyInfo>();
            var values = new List<Object>();

            // ConcurrencyMode.Multiple is set only when the instance mode is not Single; for
            // Single the attribute keeps its default concurrency.
            if (info.InstanceMode != InstanceMode.Single)
            {
                properties.Add(_callbackBehavior_ConcurrencyMode);
                values.Add(ConcurrencyMode.Multiple);
            }

            properties.Add(_callbackBehavior_maxItemsInObjectGraph);
            // Int32.MaxValue is always set, whatever the instance mode, effectively removing the
            // item limit on callback object graphs.
            values.Add(Int32.MaxValue);

            builder.SetCustomAttribute(new CustomAttributeBuilder(_callbackBehaviorCtor, Array.Empty<Object>(), properties.ToArray(), values.ToArray()));
        }

        /// <summary>
        /// Устанавливает для метода атрибут <see cref="OperationContractAttribute"/>.
        /// </summary>
        /// <param name="builder"></param>
        public static void SetOperationContract(this MethodBuilder builder)
        {
            // Reuses the shared builder, so the operation keeps the default name taken from the
            // method.
            builder.SetCustomAttribute(_operationContractBuilder);
        }

        /// <summary>
        /// Устанавливает для метода атрибут <see cref="OperationContractAttribute"/>.
        /// </summary>
        /// <param name="builder"></param>
        public static void SetOperationContract(this MethodBuilder builder, String name)
        {
            // A new builder is needed on each call because the name differs per method; it sets
            // the operation's contract name instead of the default from the method.
            builder.SetCustomAttribute(new CustomAttributeBuilder(_operationContractCtor, Array.Empty<Object>(), new PropertyInfo[] { _operationContract_Name }, new Object[] { name }));
        }

        /// <summary>
        /// Устанавливает для метода атрибут <see cref="OperationContractAttribute"/>, свойство IsOneWay = true.
        /// </summary>
        /// <param name="builder"></param>
        public static void SetIsOneWayOperationContract(this MethodBuilder builder)
        {
            // Reuses the shared one-way builder, which gives a plain OperationContractAttribute
            // with IsOneWay set to true.
            builder.SetCustomAttribute(_isOneWayOperationContractBuilder);
        }

        /// <summary>
        /// Устанавливает для метода атрибут <see cref="FaultContractAttribute"/>.
        /// </summary>
        /// <param name="builder"></param>
        public static void SetFaultContract(this MethodBuilder builder)
        {
            // Reuses the shared builder, so every method marked this way declares the same
            // ServiceError fault contract.
            builder.SetCustomAttribute(_faultContractBuilder);
        }
    }
}
