/*
 * Resolves a Type from the type name carried in DataType.
 */
using System;

namespace GalvoTro.Communication.Grpc.Shared;

public interface ICommunicationPocoManager
{
    Type GetCommunicationPocoType(string typeName);
}
