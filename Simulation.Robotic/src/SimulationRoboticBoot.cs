/*
 * Registers simulation decorators with the injection container. Each registration pairs a robotic
 * interface with a simulation class that wraps it, so resolving one of these interfaces goes
 * through its simulation class, which receives the underlying implementation in its constructor as
 * AxisDriverSimulation does. Three registrations use a Transient lifetime and the other sixteen
 * use Singleton.
 */
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Containers;

namespace Simulation.Robotic;

/// <summary>
/// Register is the bootstrapper override that receives the container; here it adds only decorator
/// registrations.
/// </summary>
public class SimulationRoboticBoot : BootStrapperCore
{
    public override void Register(IInjectionContainerRegister container)
    {
        // The first type argument is the simulation class and the second is the interface it
        // decorates.
        container.RegisterDecorator<Modules.InputOutputSensorsSimulation, global::Robotic.InputOutputSensors.IInputOutputSensors>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
        container.RegisterDecorator<Modules.PressureSimulation, global::Robotic.Pressure.IPressure>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
        container.RegisterDecorator<Modules.PressureCheckSimulation, global::Robotic.Pressure.IPressureCheck>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
        container.RegisterDecorator<Modules.RobotSimulation, global::Robotic.Robot.IRobot>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
        container.RegisterDecorator<Modules.PinchSimulation, global::Robotic.Robot.IPinch>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
        // The thermo, axis driver and board driver decorators are Transient, so each resolution
        // gets its own instance. For AxisDriverSimulation, this means each instance keeps its own
        // in-memory position and homed flag instead of sharing them across axes.
        container.RegisterDecorator<Modules.ThermoSimulation, global::Robotic.Thermocycler.IThermo>(GalvoTro.Injection.Configuration.LifeTime.Transient);
        // Singleton decorators are shared by every consumer, so any state they hold is common to
        // all of them.
        container.RegisterDecorator<Modules.CameraSimulation, global::Robotic.Optical.ICameraModule>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
        container.RegisterDecorator<Modules.OpticalSimulation, global::Robotic.Optical.IOpticalModule>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
        container.RegisterDecorator<Modules.LedsBlockSimulation, global::Robotic.Optical.ILedsBlock>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
        container.RegisterDecorator<Modules.AxisDriverSimulation, global::Robotic.BoardCommunication.IAxisDriver>(GalvoTro.Injection.Configuration.LifeTime.Transient);
        container.RegisterDecorator<Modules.BoardDriverSimulation, global::Robotic.BoardCommunication.IBoardDriver>(GalvoTro.Injection.Configuration.LifeTime.Transient);
        container.RegisterDecorator<Modules.BoardCameraSimulation, global::Robotic.Optical.ICameraBoardDriver>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
        container.RegisterDecorator<Modules.LoadingSimulation, global::Robotic.Loading.ILoading>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
        container.RegisterDecorator<Modules.InsertionAreaSimulation, global::Robotic.Loading.IInsertionArea>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
        container.RegisterDecorator<Modules.BarcodeReaderSimulation, global::Robotic.Loading.IBarcodeReader>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
        container.RegisterDecorator<Modules.PowerMeterSimulation, global::Robotic.Optical.PowerMeter.IPowerMeter>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
        container.RegisterDecorator<Modules.DoorSimulation, global::Robotic.Door.IDoor>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
        container.RegisterDecorator<Modules.IMFSimulation, global::Robotic.IMF.IIMF>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
        container.RegisterDecorator<Modules.LicenseHandleSimulation, global::Robotic.License.ILicenseHandle>(GalvoTro.Injection.Configuration.LifeTime.Singleton);
    }
}
