/*
 * Reflection helpers for the communication layer: calling a public method by name, wrapping an
 * object's events so they can be raised from outside, wiring every event of an object to one
 * generic handler method, pulling the element type out of a List type name, and finding the single
 * communication interface a type implements. SusbscribeEvents relies on CreateHandler and its two
 * builders, which compile expression trees that call the generic handler with the event name and
 * the event's argument. SusbscribeEvents and GetCommunicationInterface trace their failures and
 * rethrow them with the cause as the inner exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using GalvoTro.Communication.Grpc.Shared;

namespace GalvoTro.Communication.Grpc.Tools
{
    internal static class ReflectionManager
    {
        public static object InvokeMethod(object instance, string methodeName, object[] parameters)
        {
            var instanceType = instance.GetType();

            // GetMethod(name) searches public methods only and throws AmbiguousMatchException when
            // overloads share the name.
            var methodInfo = instanceType.GetMethod(methodeName);
        
            TraceManager.DebugTrace($"Invoking method {methodeName} from type {instanceType}", nameof(InvokeMethod));
            
            if (methodInfo == null)
            {
                throw new Exception($"Cannot invoke method {methodeName} from type {instanceType}.");
            }
            // An exception thrown by the called method arrives wrapped in
            // TargetInvocationException.
            var result = methodInfo.Invoke(instance, parameters);
            
            return result;
        }

        public static Dictionary<string, EventInvocator> GetEventInvocator(object source)
        {
            var classType = source.GetType();
            Trace.TraceInformation($"Getting event handlers from type: {classType}");

            var eventInvocators = new Dictionary<string, EventInvocator>();

            // GetEvents returns public events only, so only those get an invocator, keyed by event
            // name.
            foreach( var eventInfo in classType.GetEvents())
            {
                
                // A private instance field with the event's name is searched on this type only; a
                // private field declared on a base class is not found and gives null here.
                var eventBackingField = classType.GetField(eventInfo.Name, 
                    BindingFlags.NonPublic | BindingFlags.Instance);
                
                eventInvocators.Add(eventInfo.Name, new EventInvocator(eventBackingField, source));
            }

            return eventInvocators;
        }
        
        public static void SusbscribeEvents(object target, string methodName)
        {
            var classType = target.GetType();
            Trace.TraceInformation($"Subscribing all {classType} events to {methodName} method...");

            // The handler is looked up as a non-public instance method on the base type, so the
            // target must derive from the class that declares it. The handler must be generic with
            // one type parameter and accept (event name, argument), because the builders below
            // call it that way.
            var testMethod = classType.BaseType.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance);

            foreach (var eventInfo in classType.GetEvents())
            {
                try
                {
                    // The first event whose handler cannot be built stops the loop with an
                    // exception, and events bound before it stay subscribed.
                    eventInfo.AddEventHandler(target, CreateHandler(target, eventInfo, testMethod));
                }
                catch (Exception ex)
                {
                    var message = $"Cannot bind event {eventInfo.Name}, please check invocation paramaters (must be: Action<T> where T is a System type or T implements {nameof(ICommunicationPoco)})";
                    Trace.TraceError(message);
                    throw new Exception(message, ex);
                }
            }
        }
        
        private static Delegate CreateHandler(object target, EventInfo eventInfo, MethodInfo method)
        {
            // The parameter count comes from the delegate type's Invoke signature; for example,
            // Action<int> has one parameter of type int.
            var parameters = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters();
            switch (parameters.Length)
            {
                case 0:
                    return CreateHandlerWithoutParameters(target, eventInfo, method);

                case 1:
                    var firstParameter = parameters.Single();
                    return CreateHandlerWithOneParameters(target, firstParameter, eventInfo, method);

                case 2: //Not yet supported
                default:
                    throw new ArgumentException(
                        $"For the Type {target.GetType().Name} - eventInfo {eventInfo.Name}: only zero or one parameter is allowed");
            }
        }

        private static Delegate CreateHandlerWithoutParameters(object target, EventInfo eventInfo, MethodInfo method)
        {
            // Events without arguments call the handler as Method<object>(eventName, null).
            var genericMethod = method.MakeGenericMethod(typeof(object));
            var call = Expression.Call(Expression.Constant(target), genericMethod,
                Expression.Constant(eventInfo.Name), Expression.Constant(null));
            return Expression.Lambda(eventInfo.EventHandlerType, call).Compile();
        }

        private static Delegate CreateHandlerWithOneParameters(object target, ParameterInfo parameter, EventInfo eventInfo, MethodInfo method)
        {
            // For Action<int>, this compiles to x => target.Method<int>(eventName, x), typed as
            // the event's own delegate type so that AddEventHandler accepts it.
            var eventParameter = Expression.Parameter(parameter.ParameterType);
            var genericMethod = method.MakeGenericMethod(parameter.ParameterType);
            var call = Expression.Call(Expression.Constant(target), genericMethod,
                Expression.Constant(eventInfo.Name), eventParameter);
            var lambda = Expression.Lambda(eventInfo.EventHandlerType, call, eventParameter);
            return lambda.Compile();
        }

        public static string GetGenericListArgType(string dataType)
        {
            if (dataType.StartsWith($"System.Collections.Generic.List"))
            {
                // Takes everything after the first "[" and removes every "]":
                // "System.Collections.Generic.List`1[System.Int32]" gives "System.Int32". Names
                // that do not start with the List prefix return null.
                return dataType.Substring(dataType.IndexOf("[", StringComparison.InvariantCulture) + 1).Replace("]", string.Empty);
            }

            return null;
        }

        public static string GetCommunicationInterface(ICommunicationConfig communicationConfig, Type derivedType)
        {
            Trace.TraceInformation($"Getting communication interface implemented by type: {derivedType}");
            if (communicationConfig == null)
            {
                Trace.TraceError("Client proxy is not initialized.");
                throw new Exception("Client proxy is not initialized.");
            }

            try
            {
                // Single throws when no interface, or more than one, matches the namespace prefix,
                // and both cases become the exception below. Only the interface's short name is
                // returned.
                return derivedType.GetInterfaces().Single(i => i.Namespace != null && i.Namespace.StartsWith(communicationConfig.ComInterfaceNamespace)).Name;
            }
            catch (Exception ex)
            {
                var message = $"Business communication class {derivedType.Name} must implement a business communication interface from namespace: {communicationConfig.ComInterfaceNamespace}";
                Trace.TraceError(message);
                throw new Exception(message, ex);
            }
        }
    }
}
