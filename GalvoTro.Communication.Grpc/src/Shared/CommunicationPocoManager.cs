/*
 * Resolves type names received over the wire to Types. Names that JsonHelper reports as
 * serializable resolve through Type.GetType. All other names come from a dictionary built once at
 * construction by scanning every type of every loaded assembly. The scan keeps non-interface types
 * assignable to ICommunicationPoco, plus enums whose namespace equals the configured
 * EnumTypesNamespace. Keys are Type.ToString() names, the same text SerializationManager writes as
 * DataType.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using GalvoTro.Communication.Grpc.Tools;

namespace GalvoTro.Communication.Grpc.Shared
{
    internal class CommunicationPocoManager : ICommunicationPocoManager
    {
        private readonly Dictionary<string, Type> _comPocoTypes;
        private readonly ICommunicationConfig _communicationConfig;

        private readonly Type _comPocoInterfaceType;

        public CommunicationPocoManager(ICommunicationConfig communicationConfig)
        {
            _communicationConfig = communicationConfig;

            _comPocoInterfaceType = typeof(ICommunicationPoco);

            // Assemblies loaded after construction are not scanned. ToDictionary throws if two
            // kept types share the same full name.
            _comPocoTypes = GetCommunicationPocoTypesFromAppDomain();
        }

        public Type GetCommunicationPocoType(string typeName)
        {
            TraceManager.DebugTrace("Getting communication POCO type from type name: " + typeName);

            if (JsonHelper.IsTypeSerializable(typeName))
            {
                return Type.GetType(typeName);
            }

            // Unknown names are logged and raise ArgumentException rather than returning null.
            if (_comPocoTypes.TryGetValue(typeName, out var type))
            {
                return type;
            }

            string errorMessage = "Communication POCO type not found: " + typeName;
            Trace.TraceError(errorMessage);
            throw new ArgumentException(errorMessage);
        }

        private Dictionary<string, Type> GetCommunicationPocoTypesFromAppDomain()
        {
            Trace.TraceInformation("Getting ICommunicationPoco implementations from current domain...");

            // Get all accessible assembly in current application domain
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetTypes())
                .Where(IsSupportedTypeForCommunication)
                .ToDictionary(type => type.ToString(), type => type);
        }

        private bool IsSupportedTypeForCommunication(Type type)
        {
            // Checked first because ICommunicationPoco is assignable to itself and would otherwise
            // be kept.
            if (type.IsInterface)
            {
                return false;
            }

            if (!type.IsEnum)
            {
                return _comPocoInterfaceType.IsAssignableFrom(type);
            }

            if (string.IsNullOrEmpty(_communicationConfig.EnumTypesNamespace))
            {
                // If we do not define enum namespace we cannot use any kind of enum in communication
                return false;
            }

            // Enums are not ICommunicationPoco, so check for namespace only
            return type.Namespace == _communicationConfig.EnumTypesNamespace;
        }
    }
}
