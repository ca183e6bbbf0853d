/*
 * Calls every handler of an event from outside its owner by reading the event's delegate field on
 * the source object through reflection at each call, so handlers added after construction are
 * included.
 */
using System;
using System.Reflection;

namespace GalvoTro.Communication.Grpc.Tools
{
    internal class EventInvocator
    {
        private readonly FieldInfo _eventBackingField;

        private readonly object _source;

        public EventInvocator(FieldInfo eventBackingField, object source)
        {
            _eventBackingField = eventBackingField;
            _source = source;
        }

        public void InvokeEvents(object parameter = null)
        {
            // A null field value, meaning no subscribers, or a value that is not a delegate, makes
            // the call do nothing.
            if (_eventBackingField.GetValue(_source) is not MulticastDelegate eventDelegate)
            {
                return;
            }

            foreach (var handler in eventDelegate.GetInvocationList())
            {
                // Handlers that take no parameters get an empty argument array; all other handlers
                // receive the single parameter, which may be null.
                handler.Method.Invoke(handler.Target, handler.Method.GetParameters().Length == 0 ? Array.Empty<object>() : new[] { parameter });
            }
        }
    }
}
