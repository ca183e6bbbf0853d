/*
 * Wraps a camera board driver and passes SimulateMethod the real call together with replacement
 * delegates keyed by SimulationReference values. In the simulated image paths, GetImage reads the
 * file named by ImageName with OpenCV and brings it to 16-bit single-channel form. It then feeds
 * those bytes to the wrapped driver's own GetImage, so the returned RawImage is still built by
 * that driver. After either path, an ISimulationErrorInjector can alter the outcome: a matching
 * fault makes a board command report false, or zeroes an image's capture duration. Both injection
 * paths share one counter that clears the injected fault after a fixed number of hits, and the
 * constructor reads an optional pause used only by the SwitchColorScanChipGreen branch.
 */
using System;
using System.Threading;
using CommonData.Data;
using CommonData.Managers.EnvironmentHelpers;
using CommonException.Data;
using OpenCvSharp;
using Robotic.ImageHelpers;
using Simulation.Base;
using Simulation.Base.Interfaces;
using Robotic.Optical;
using Castle.Core.Internal;
using System.IO;
using System.Linq;

namespace Simulation.Robotic.Modules
{
    public class BoardCameraSimulation : SimulationDecoratorBase, ICameraBoardDriver
    {
        /// <summary>
        /// Wrapped driver; every public member ends up calling it, including the simulated branches
        /// of both SimulateMethod calls.
        /// </summary>
        private readonly ICameraBoardDriver _cameraBoardDriver;
        private readonly ISimulationErrorInjector _simulationErrorInjector;
        /// <summary>
        /// Count of injected-fault hits applied so far; shared by both override methods and set
        /// back to 0 when the injector's fault is cleared.
        /// </summary>
        private int _iterations;

        public bool IsCameraPresent
        {
            get => _cameraBoardDriver.IsCameraPresent;
            set => _cameraBoardDriver.IsCameraPresent = value;
        }

        public Func<bool> IsParentModuleSimulated
        {
            // A null wrapped driver yields a delegate returning false instead of throwing; the
            // setter dereferences the driver without a check.
            get { return _cameraBoardDriver != null ? _cameraBoardDriver.IsParentModuleSimulated : () => false; }
            set { _cameraBoardDriver.IsParentModuleSimulated = value; }
        }
        public string ImageName { get => _cameraBoardDriver.ImageName; set => _cameraBoardDriver.ImageName = value; }
        /// <summary>
        /// Number of injected-fault hits before the fault is cleared, passed to
        /// ResetSimuInjectionErrorAfterNAttempts.
        /// </summary>
        private int _nbAttempts = 5;
        /// <summary>
        /// Milliseconds slept in the SwitchColorScanChipGreen branch of GetImage; stays 200 unless
        /// WorkActions.json overrides it.
        /// </summary>
        private int _pause = 200;
        public BoardCameraSimulation(ICameraBoardDriver cameraBoardDriver, ISimulationInvoker invoker,
            ISimulationErrorInjector simulationErrorInjector) : base(invoker)
        {
            _cameraBoardDriver = cameraBoardDriver;
            _simulationErrorInjector = simulationErrorInjector;
            // Runs in the constructor so _pause is settled before the first GetImage.
            LoadScanChipSimulationPause();
        }
        public bool ExecuteBoardCommand_Camera(string moduleName, Func<bool> cameraAction)
        {
            // The simulated branch skips both the board command and cameraAction, marks the camera
            // as present on the wrapped driver and reports success.
            bool result = SimulateMethod(
                () => _cameraBoardDriver.ExecuteBoardCommand_Camera(moduleName, cameraAction),
                (SimulationReference.SimulationON, () =>
                {
                    IsCameraPresent = true;
                    return true;
                })
            );

            // Runs after either branch, so an injected fault replaces the real or simulated
            // result; the override returns true for any fault that does not match, which turns a
            // false result into true.
            if (_simulationErrorInjector.IsTriggeredFunctionInFault())
                result = OverrideCommandCameraWithErrorInjection(cameraAction);


            return result;
        }
        public RawImage<byte> GetImage(byte[] buffer, int width, int height, int offset, int captureDuration)
        {
            RawImage<byte> result = SimulateMethod(
                () => _cameraBoardDriver.GetImage(buffer, width, height, offset, captureDuration),
                (SimulationReference.SimulationON, () =>
                {
                    // With no ImageName the wrapped driver receives a null buffer and a 0 x 0
                    // size.
                    byte[] imgArray = null;
                    int simulationWidth;
                    int simulationHeight;
                    if (ImageName.IsNullOrEmpty())
                    {
                        simulationWidth = 0;
                        simulationHeight = 0;
                    }
                    else
                    {
                        using (var img = Cv2.ImRead(ImageName, ImreadModes.AnyDepth))
                        {
                            simulationWidth = img.Width;
                            simulationHeight = img.Height;

                            if (simulationWidth == 0 || simulationHeight == 0)
                            {
                                // A file that cannot be read gives an empty Mat, so a zero size is
                                // raised as an error instead of passing an empty image on.
                                throw new Exception("Abnormal simulated image");
                            }

                            if (img.Type() != MatType.CV_16UC1)
                                img.ConvertTo(img, MatType.CV_16UC1, 257d, 0d);
                            img.GetArray(out ushort[] imgOutput);
                            imgArray = imgOutput.ConvertUInt16ArrayToByteArray();// simulation image depth is 16 bits
                        }
                    }
                    // The caller's buffer, width, height, offset and capture duration are ignored
                    // here; offset 0 and a fixed 2000 are passed instead.
                    return _cameraBoardDriver.GetImage(imgArray, simulationWidth, simulationHeight, 0, 2000);
                }),
                (SimulationReference.SwitchColorScanChipGreen, () =>
                {
                    byte[] imgArray = null;
                    int simulationWidth;
                    int simulationHeight;
                    if(ImageName.IsNullOrEmpty())  
                    {
                        simulationWidth = 0;
                        simulationHeight = 0;
                    }
                    else
                    {
                        using (var img = Cv2.ImRead(ImageName, ImreadModes.AnyDepth))
                        {
                            simulationWidth = img.Width;
                            simulationHeight = img.Height;

                            if (simulationWidth == 0 || simulationHeight == 0)
                            {
                                throw new Exception("Abnormal simulated image");
                            }

                            if (img.Type() != MatType.CV_16UC1)
                                img.ConvertTo(img, MatType.CV_16UC1, 257d, 0d);
                            img.GetArray(out ushort[] imgOutput);
                            imgArray = imgOutput.ConvertUInt16ArrayToByteArray();// simulation image depth is 16 bits
                        }
                    }

                    Thread.Sleep(_pause);
                    return _cameraBoardDriver.GetImage(imgArray, simulationWidth, simulationHeight, 0, 2000);
                })

            );
            // Only the capture duration of the returned image is changed; its pixel data is kept.
            if (_simulationErrorInjector.IsTriggeredFunctionInFault())
                OverrideCaptureImageDurationWithErrorInjection(result);
            return result;
        }
        
        public void SetROIParameters(int roi_x, int roi_y, int roi_width, int roi_height)
        {
            _cameraBoardDriver.SetROIParameters(roi_x, roi_y, roi_width, roi_height);
        }

        private bool OverrideCommandCameraWithErrorInjection(Func<bool> cameraAction)
        {
            var ownerFunctionInFault = _simulationErrorInjector.GetRoboticFunctionInFault();
            // Matches only faults aimed at this interface whose MethodName appears in the name of
            // the method behind cameraAction; faults for other modules fall through to true.
            if (ownerFunctionInFault.ModuleName == nameof(ICameraBoardDriver) &&
                cameraAction.Method.Name.Contains(ownerFunctionInFault.MethodName))
            {
                var errorCode = ownerFunctionInFault.ErrorCode;
                // Only these two warnings make the command fail, and each failure advances the
                // shared attempt counter.
                if (errorCode == ErrorCodes.TempWarning || errorCode == ErrorCodes.IllumEnvWarning)
                {
                    ResetSimuInjectionErrorAfterNAttempts(_nbAttempts);
                    return false;
                }
            }
            return true;
        }

        private void OverrideCaptureImageDurationWithErrorInjection(RawImage<byte> image)
        {
            var ownerFunctionInFault = _simulationErrorInjector.GetRoboticFunctionInFault();
            // Unlike the command override, no module or method check is made, so any
            // CaptureWarning fault applies; the null-conditional covers the case where no fault is
            // set.
            if (ownerFunctionInFault?.ErrorCode == ErrorCodes.CaptureWarning)
            {
                image.CaptureDuration = 0;
                ResetSimuInjectionErrorAfterNAttempts(_nbAttempts);
            }
        }

        private void LoadScanChipSimulationPause()
        {
            var sPath = Path.Combine(EnvironmentManager.QX700InstrumentControllerSimulationFolder.FullName, "WorkActions.json");
            // With no file the default 200 ms pause is kept.
            if (!new System.IO.FileInfo(sPath).Exists)
            {
                return;
            }
            try
            {
                // Expects a line such as GetImage;True;500, which would set _pause to 500; only
                // the first line containing GetImage counts. A missing line, too few fields or a
                // non-numeric value throws here and is swallowed below.
                var parameters = File.ReadAllLines(sPath).First(l => l.Contains("GetImage")).Split(';');
                if (parameters[1] == "True")
                {
                    _pause = int.Parse(parameters[2]);
                }
            }
            catch
            {
                //nothing -> will keep initial pause value, without SwitchColorScanChipGreen Action
            }
        }

        private void ResetSimuInjectionErrorAfterNAttempts(int nbAttempts)
        {
            // With nbAttempts 5, calls made while _iterations is 0 to 3 increment it. The fifth
            // call sees 4 >= 4, so it resets the counter and clears the fault, which leaves five
            // consecutive calls faulted.
            if (_iterations >= nbAttempts - 1)
            {
                _iterations = 0;
                _simulationErrorInjector.ResetRoboticFunctionInfault();
            }
            else
            {
                _iterations++;
            }
        }
    }
}
