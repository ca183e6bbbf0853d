/*
 * Members shared by client and server proxies: initialization with a config, type resolution and
 * incoming messages.
 */
using GalvoTro.Communication.Grpc.Shared;
using System;
using Google.Protobuf.WellKnownTypes;

namespace GalvoTro.Communication.Grpc.Server;
public interface IProxy
{
    void Initialize(ICommunicationConfig communicationConfig);

    ICommunicationConfig CommunicationConfig { get; }
    ICommunicationPocoManager CommunicationPocoManager { get; }

    event Action<MessageParameter> MessageReceived;
}
