/*
 * Reads a client base type through reflection and builds a ServiceMethod for each public instance
 * method it recognises as a remote call. GetMethods sorts every declared method by its return
 * type. Void covers one-way operations, event add accessors paired with a non-public Raise method,
 * and, on request, synchronous calls. ValueTask and ValueTask of T cover async unary, message and
 * server-streaming calls, and the streaming call generics cover client and duplex streaming. Async
 * method names must end in "Async", which is stripped, or NotSupportedException is thrown. The
 * private helpers recognise message shapes by where a Stream parameter sits, and they unwrap
 * message and response reader types into the payload type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Generator
{
    public static class ClientStructure
    {
        public static List<ServiceMethod> GetMethods(Type clientBaseType, bool searchSyncMethods = false)
        {
            List<ServiceMethod> result = new List<ServiceMethod>();

            // DeclaredOnly keeps inherited members out, so only methods written on this client
            // type itself are described.
            MethodInfo[] methods = clientBaseType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            for (int i = 0; i < methods.Length; ++i)
            {
                MethodInfo info = methods[i];
                Type returnType = info.ReturnType;
                string name = info.Name;

                if (returnType == ServiceTypes.VoidType)
                {
                    if (info.HasAttribute<IsOneWayOperationAttribute>())
                    {
                        ParameterInfo[] parameters = info.GetParameters();

                        // One-way methods must be void and carry the attribute. Their parameters
                        // come from GetMethodParameters, which drops the last one.
                        result.Add(new ServiceMethod(name, ServiceTypes.VoidType, OperationType.Unary,
                            GetMethodParameters(parameters), info, false, true));
                    }
                    else if (info.Attributes.HasFlag(MethodAttributes.SpecialName) && info.Name.StartsWith("add_"))
                    {
                        // Removes the four-character accessor prefix, so add_Changed becomes
                        // Changed.
                        name = name.Substring("get_".Length);

                        // Each event needs a non-public instance method named Raise plus the event
                        // name; if there is none, the accessor is rejected.
                        MethodInfo raiseMethod = clientBaseType.GetMethod("Raise" + name,
                            BindingFlags.Instance | BindingFlags.NonPublic) ?? throw new NotSupportedException(info.Name);

                        ParameterInfo[] parameters = raiseMethod.GetParameters();
                        // The raise method's first parameter is the event payload, and a raise
                        // method without parameters gives a void payload.
                        Type parameterType = parameters.Length == 0 ? ServiceTypes.VoidType : parameters[0].ParameterType;

                        // The add accessor's only parameter is the handler delegate type, which
                        // decides the event kind below.
                        Type handlerType = info.GetParameters()[0].ParameterType;
                        // Handlers built on the TaskEventHandler generic definition mark
                        // asynchronous feedback; any other handler type, synchronous feedback or a notification.
                        OperationType operationType = handlerType.IsGenericType && handlerType.GetGenericTypeDefinition() ==
                            ServiceTypes.TaskEventHandlerType ? OperationType.AsyncFeedback :
                            // A raise method that returns nothing gets no answer: a notification, as the server's NotifyWriter sends.
                            raiseMethod.ReturnType == ServiceTypes.VoidType ? OperationType.Notify : OperationType.Feedback;

                        // Only synchronous feedback takes an answer type, from the first generic
                        // argument of the raise method's return type; the other kinds record null.
                        Type returnType2 = operationType == OperationType.Feedback ?
                            raiseMethod.ReturnType.GetGenericArguments()[0] : null;

                        result.Add(new ServiceMethod(name, parameterType, operationType, returnType2, raiseMethod, true));
                    }
                    else if (searchSyncMethods)
                    {
                        // Synchronous void methods are collected only on request, and only when
                        // their last parameter is the client call context.
                        ParameterInfo[] parameters = info.GetParameters();

                        if (parameters.Length != 0 && parameters[parameters.Length - 1].ParameterType == ServiceTypes.ClientCallContextType)
                        {
                            if (IsMessageMethod(parameters, out OperationType operationType, out Type parameterType))
                            {
                                result.Add(new ServiceMethod(name, ServiceTypes.VoidType, operationType, parameterType, info, false));
                            }
                            else
                            {
                                result.Add(new ServiceMethod(name, ServiceTypes.VoidType, OperationType.Unary,
                                    GetMethodParameters(parameters), info, false, false));
                            }
                        }
                    }
                }
                else if (returnType == ServiceTypes.ValueTaskType)
                {
                    // Plain ValueTask methods return no value, so they become unary or message
                    // calls with a void result.
                    if (name.EndsWith("Async"))
                    {
                        name = name.Substring(0, name.Length - "Async".Length);
                    }
                    else
                    {
                        throw new NotSupportedException(info.Name);
                    }

                    ParameterInfo[] parameters = info.GetParameters();

                    // No return type is passed here, so only the request message shapes can match.
                    if (IsMessageMethod(parameters, out OperationType operationType, out Type parameterType))
                    {
                        result.Add(new ServiceMethod(name, ServiceTypes.VoidType, operationType, parameterType, info, true));
                    }
                    else
                    {
                        result.Add(new ServiceMethod(name, ServiceTypes.VoidType, OperationType.Unary,
                            GetMethodParameters(parameters), info, true, false));
                    }
                }
                else
                {
                    // A generic return that is none of the three handled definitions falls through
                    // to the synchronous check below, as does any non-generic return.
                    if (returnType.IsGenericType)
                    {
                        Type genericType = returnType.GetGenericTypeDefinition();
                        Type[] genericArguments = returnType.GetGenericArguments();
                        Type genericArgument = genericArguments[0];

                        if (genericType == ServiceTypes.TValueTaskType)
                        {
                            if (name.EndsWith("Async"))
                            {
                                name = name.Substring(0, name.Length - "Async".Length);
                            }
                            else
                            {
                                throw new NotSupportedException(info.Name);
                            }

                            ParameterInfo[] parameters = info.GetParameters();

                            // Message shapes are tested before server streaming. This call may
                            // replace genericArgument with the unwrapped message type, so a
                            // TMessage of Foo becomes Foo.
                            if (IsMessageMethod(parameters, ref genericArgument, out OperationType operationType, out Type parameterType))
                            {
                                result.Add(new ServiceMethod(name, genericArgument, operationType, parameterType, info, true));
                            }
                            else
                            {
                                // A ResponseReader of T result marks server streaming and is
                                // unwrapped to T; any other result is a plain unary return.
                                operationType = IsServerStreamingMethod(ref genericArgument) ?
                                    OperationType.ServerStreaming : OperationType.Unary;

                                result.Add(new ServiceMethod(name, genericArgument, operationType,
                                    GetMethodParameters(parameters), info, true, false));
                            }

                            continue;
                        }
                        else if (genericType == ServiceTypes.StreamingCallType)
                        {
                            // Streaming call generics carry the request type first and the
                            // response type second. So the second argument becomes the return type
                            // and the first becomes the parameter type.
                            result.Add(new ServiceMethod(name, genericArguments[1], OperationType.ClientStreaming,
                                genericArgument, info, true));

                            continue;
                        }
                        else if (genericType == ServiceTypes.DuplexStreamingCallType)
                        {
                            result.Add(new ServiceMethod(name, genericArguments[1], OperationType.DuplexStreaming,
                                genericArgument, info, true));

                            continue;
                        }
                    }

                    // Reached for non-generic returns and for generic ones that matched nothing
                    // above; the whole return type is then the candidate result.
                    if (searchSyncMethods)
                    {
                        ParameterInfo[] parameters = info.GetParameters();

                        if (parameters.Length != 0 && parameters[parameters.Length - 1].ParameterType == ServiceTypes.ClientCallContextType)
                        {
                            if (IsMessageMethod(parameters, ref returnType, out OperationType operationType, out Type parameterType))
                            {
                                result.Add(new ServiceMethod(name, returnType, operationType, parameterType, info, false));
                            }
                            else
                            {
                                operationType = IsServerStreamingMethod(ref returnType) ?
                                    OperationType.ServerStreaming : OperationType.Unary;

                                result.Add(new ServiceMethod(name, returnType, operationType,
                                    GetMethodParameters(parameters), info, false, false));
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Copies every parameter except the last into name and type pairs, since on the
        /// synchronous paths the last one is the client call context. A method with zero or one
        /// parameter gives an empty list.
        /// </summary>
        private static List<ServiceMethod.Parameter> GetMethodParameters(ParameterInfo[] parameters)
        {
            List<ServiceMethod.Parameter> result = new List<ServiceMethod.Parameter>();

            for (int i = 0, c = parameters.Length - 1; i < c; ++i)
            {
                var p = parameters[i];
                result.Add(new ServiceMethod.Parameter(p.Name, p.ParameterType));
            }

            return result;
        }

        /// <summary>
        /// Replaces a ResponseReader generic with its item type in place and returns true; any
        /// other type is left unchanged.
        /// </summary>
        private static bool IsServerStreamingMethod(ref Type argumentType)
        {
            if (!argumentType.IsGenericType)
                return false;

            if (argumentType.GetGenericTypeDefinition() != ServiceTypes.ResponseReaderType)
                return false;

            argumentType = argumentType.GetGenericArguments()[0];

            return true;
        }

        /// <summary>
        /// Checks only the request message shapes, by passing a null return type, which
        /// IsMessageReturnType rejects.
        /// </summary>
        private static bool IsMessageMethod(ParameterInfo[] parameters, out OperationType type, out Type parameterType)
        {
            Type returnType = null;

            return IsMessageMethod(parameters, ref returnType, out type, out parameterType);
        }

        /// <summary>
        /// Sorts parameter lists into message kinds. With a message return, (message, Stream,
        /// context) and (Stream, context) are duplex, and anything else is a response message typed
        /// by the first parameter, or untyped when that parameter is the context. Without a message
        /// return, the same two Stream shapes are request messages. For example, (Foo, Stream,
        /// ClientCallContext) returning plain ValueTask gives RequestMessage with Foo.
        /// </summary>
        private static bool IsMessageMethod(ParameterInfo[] parameters, ref Type returnType, out OperationType type, out Type parameterType)
        {
            // These defaults keep the out values defined when false is returned.
            type = OperationType.Unary;
            parameterType = null;

            if (IsMessageReturnType(ref returnType))
            {
                if (parameters.Length == 3 && parameters[1].ParameterType == ServiceTypes.StreamType)
                {
                    parameterType = parameters[0].ParameterType;
                    type = OperationType.DuplexMessage;

                    return true;
                }

                if (parameters.Length == 2 && parameters[0].ParameterType == ServiceTypes.StreamType)
                {
                    type = OperationType.DuplexMessage;

                    return true;
                }

                // For a response message only the first parameter is examined.
                parameterType = parameters[0].ParameterType;

                if (parameterType == ServiceTypes.ClientCallContextType)
                    parameterType = null;

                type = OperationType.ResponseMessage;

                return true;
            }

            if (parameters.Length == 3 && parameters[1].ParameterType == ServiceTypes.StreamType)
            {
                parameterType = parameters[0].ParameterType;
                type = OperationType.RequestMessage;

                return true;
            }

            if (parameters.Length == 2 && parameters[0].ParameterType == ServiceTypes.StreamType)
            {
                type = OperationType.RequestMessage;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Recognises message results and replaces returnType with the payload: a Stream result
        /// becomes void, and a TMessage of T becomes T. A null or any other type returns false and
        /// stays unchanged.
        /// </summary>
        private static bool IsMessageReturnType(ref Type returnType)
        {
            if (returnType is null)
                return false;

            if (returnType == ServiceTypes.StreamType)
            {
                returnType = ServiceTypes.VoidType;

                return true;
            }

            if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == ServiceTypes.TMessageType)
            {
                returnType = returnType.GetGenericArguments()[0];

                return true;
            }

            return false;
        }
    }
}
