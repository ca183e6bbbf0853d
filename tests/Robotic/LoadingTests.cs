/*
 * Checks that Loading stops its monitoring promptly when it was started while no pressure sensor
 * board is assigned; all collaborators except the command manager are Fake.Of objects.
 */
using System.Diagnostics;
using DalFacade.Library.Interfaces;
using Parameters.Interface;
using Robotic;
using Robotic.BoardCommunication;
using Robotic.IMF;
using Robotic.InputOutputSensors;
using Robotic.Loading;
using Robotic.RoboticCommand;
using Tests.InstrumentFeatures;
using Xunit;

namespace Tests.Robotic;

public class LoadingTests
{
    [Fact]
    public void MonitoringStoppedBeforeTheSensorBoardIsAssigned_EndsAtOnce()
    {
        var sensors = Fake.Of<IInputOutputSensors>();
        // No board is assigned, so the monitoring loop has nothing to read and stays in its
        // waiting state.
        sensors.LoadingPressureBoardDriver = null;
        var loading = new Loading(Fake.Of<IInsertionArea>(), Fake.Of<ILoadingPositions>(), Fake.Of<IBarcodeReader>(), Fake.Of<IAxisDriverFactory>(),
            Fake.Of<IIMF>(), Fake.Of<IParametersManager>(), new RoboticCmdManager(), sensors, Fake.Of<IDalRoboticFacade>());
        loading.StartMonitoring();
        // Gives the monitoring loop time to start before it is stopped.
        Thread.Sleep(100);

        var stop = Stopwatch.StartNew();
        loading.StopMonitoring();
        Assert.InRange(stop.ElapsedMilliseconds, 0, 1000); // the waiting loop sees the stop, not the 2 s wait
    }
}
