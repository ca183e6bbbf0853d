/*
 * Tells whether a type, given as its full-name string, belongs to a fixed set: bool, string, the
 * integer and floating-point types, decimal, DateTime, byte[] and Guid. The static constructor
 * builds that set once.
 */
using System;
using System.Collections.Generic;

namespace GalvoTro.Communication.Grpc.Tools
{
    internal static class JsonHelper
    {
        private static readonly HashSet<string> SerializableTypes;

        static JsonHelper()
        {
            // The keys are Type.ToString() results such as "System.Int32" or "System.Byte[]", so
            // callers must pass that exact spelling, compared case-sensitively.
            SerializableTypes = new HashSet<string>
            {
                typeof(bool).ToString(),
                typeof(string).ToString(),
                
                typeof(byte).ToString(),
                typeof(sbyte).ToString(),
                
                typeof(ushort).ToString(),
                typeof(short).ToString(),

                typeof(uint).ToString(),
                typeof(int).ToString(),
                
                typeof(ulong).ToString(),
                typeof(long).ToString(),
                
                typeof(float).ToString(),
                typeof(double).ToString(),
                typeof(decimal).ToString(),
                
                typeof(DateTime).ToString(),

                typeof(byte[]).ToString(),

                typeof(Guid).ToString(),
            };
        }

        /// <summary>
        /// Generic names such as a List type are not in the set, so they return false.
        /// </summary>
        public static bool IsTypeSerializable(string typeFullName)
        {
            return SerializableTypes.Contains(typeFullName);
        }
    }
}
