/*
 * Exposes the features manager's data to communication clients as FeaturePoco objects and relays
 * the manager's status-change events through its own event. The list queries fetch features from
 * the manager and convert each through GetFeature, so every poco is built the same way.
 * Acknowledgement passes straight to the manager. The constructor subscribes to the manager's
 * event, and the finalizer removes that subscription.
 */
using CommonDataEnumTypes;
using CommonException.Data;
using CommunicationInterfaces;
using CommunicationPocos;
using FeaturesManagement;
using GalvoTro.Communication.Grpc.Server;
using GalvoTro.Communication.Grpc.Shared;

namespace FeaturesCommunication;

public class ServerFeatures : ServerModuleBase, IFeaturesCommunication, ICommunicationModule
{
    public event Action<FeaturePoco>? FeatureStatusChanged;
    private readonly IFeaturesManager _featuresManager;


    public ServerFeatures(IFeaturesManager featuresManager, IServerProxy serverProxy) : base(serverProxy)
    {
        _featuresManager = featuresManager;
        _featuresManager.FeatureStatusChanged += NotifyFeatureStatusChanged;
    }
    ~ServerFeatures()
    {
        _featuresManager.FeatureStatusChanged -= NotifyFeatureStatusChanged;
    }
    public FeaturePoco GetFeature(Features featureEnum)
    {
        IFeature featureFromManagement = _featuresManager.GetFeature(featureEnum);
        FeaturePoco featurePoco = new FeaturePoco();
        featurePoco.Feature = featureFromManagement.Feature;
        featurePoco.Status = featureFromManagement.Status;
        featurePoco.Acknowledgeable = featureFromManagement.Acknowledgeable;
        featurePoco.Level = featureFromManagement.Level;
        // With no fault reason, Error becomes ErrorCodes.NoError and ErrorMessage becomes empty,
        // so both are set on either branch.
        if (featureFromManagement.ReasonInFault !=null) 
        {
            featurePoco.Error = featureFromManagement.ReasonInFault.Code;
            featurePoco.ErrorMessage = featureFromManagement.ReasonInFault.Message;
        }
        else
        {
            featurePoco.Error = ErrorCodes.NoError;
            featurePoco.ErrorMessage = "";
        }
        return featurePoco;
    }
    public List<FeaturePoco> GetAllFeatures()
    {
        List<FeaturePoco> pocos = new List<FeaturePoco>();
        foreach (IFeature feature in _featuresManager.GetFeatures())
        {
            // Each feature is fetched again by its enum, so the manager is queried once for the
            // list and once more per feature.
            pocos.Add(GetFeature(feature.Feature));
        }
        return pocos;
    }
    public List<FeaturePoco> GetFeatures(FeatureStatus status)
    {
        List<FeaturePoco> pocos = new List<FeaturePoco>();

        foreach (IFeature feature in _featuresManager.GetFeatures(status))
        {
            pocos.Add(GetFeature(feature.Feature));
        }
        return pocos;
    }
    public void AcknowledgeFeatureInFault(Features feature)
    {
        _featuresManager.AcknowledgeFeatureInFault(feature);
    }
    public void NotifyFeatureStatusChanged(FeaturePoco poco)
    {
        // The event is raised only when it has subscribers, and the manager's poco is passed on
        // unchanged.
        FeatureStatusChanged?.Invoke(poco);
    }
}
