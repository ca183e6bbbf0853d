/*
 * Lets callers query feature states and acknowledge a faulted feature through the inherited
 * ServerCall, casting each returned object to the declared poco or list type.
 */
using CommonDataEnumTypes;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Client;
using GalvoTro.Communication.Grpc.Shared;
using System;
using System.Collections.Generic;

namespace ServiceSoftware.Communication.Clients
{
    public class ClientFeatures : ClientModuleBase, IFeaturesCommunication
    {
        public event Action<FeaturePoco> FeatureStatusChanged;

        public ClientFeatures(IClientProxy clientProxy) : base(clientProxy) { }

        public void AcknowledgeFeatureInFault(Features feature)
        {
            ServerCall(feature);
        }

        public FeaturePoco GetFeature(Features featureEnum)
        {
            return (FeaturePoco)ServerCall(featureEnum);
        }

        public List<FeaturePoco> GetAllFeatures()
        {
            // GetAllFeatures sends no arguments, while GetFeatures sends a FeatureStatus filter;
            // both cast the reply straight to List<FeaturePoco>, so a null reply yields null, not
            // an empty list.
            return (List<FeaturePoco>)ServerCall();
        }

        public List<FeaturePoco> GetFeatures(FeatureStatus status)
        {
            return (List<FeaturePoco>)ServerCall(status);
        }
    }
}
