using Business.Base.Interfaces;
using CommonData.Interfaces;
using FeaturesManagement;
using Robotic;
using Robotic.Loading;
using Supervision.Management.Managers;

namespace Controller.SharedObjects;

/// <summary>
/// The services of the started libraries that the REST controllers and pollers use; filled by
/// <see cref="Controller.HostedServices.HostedServiceRestAPI"/> once the libraries are started.
/// </summary>
public static class MainServiceLibraries
{
    public static IBusinessServices BusinessServices { get; set; }
    public static IMetaDataInstrument MetaDataInstrument { get; set; }
    public static ILoading Loading { get; set; }
    public static IFeaturesManager FeaturesManager { get; set; }
    public static ILocationManager LocationManager { get; set; }
    public static IGlobalInstrument GlobalInstrument { get; set; }
}
