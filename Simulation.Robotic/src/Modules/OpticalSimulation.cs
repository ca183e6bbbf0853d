/*
 * Wraps a real optical module and forwards its properties, events and most calls unchanged, while
 * choosing which .tif image from the simulation folder the camera board driver should use for each
 * capture. The constructor lists the folder's .tif files once. UpdateSimulationFiles narrows that
 * list by capture type. GenerateFileName picks a random file from the narrowed list, preferring
 * files whose name matches the chamber's tile, and writes the path into the driver's ImageName
 * before the wrapped capture runs. The narrowed list persists between calls, so the type set by
 * PrepareCameraForCapture governs later TakePhoto and CaptureImage calls until another update.
 * Initialize and LoadIlluminationFiles hand their real call and alternative simulated bodies to
 * the base class's SimulateMethod.
 */
using Robotic.Optical;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Robotic;
using CommonException;
using Simulation.Base.Helper;
using Simulation.Base;
using Simulation.Base.Interfaces;
using CommonData.Data;
using CommonDataEnumTypes;
using System;
using CommonData.EnumTypes;
using Robotic.Robot;
using CommunicationPocos;
using CommonData.Managers.EnvironmentHelpers;
using System.Linq.Expressions;

namespace Simulation.Robotic.Modules
{
    public class OpticalSimulation : SimulationDecoratorBase, IOpticalModule
    {
        /// <summary>
        /// Wrapped module that every member delegates to; assigned only in the constructor and
        /// never replaced.
        /// </summary>
        private IOpticalModule _opticalModule;
        /// <summary>
        /// Full paths of all .tif files in the simulation folder, read once at construction, so
        /// files added later are not seen.
        /// </summary>
        private string[] _simulationImageFiles;
        /// <summary>
        /// Subset that GenerateFileName draws from; starts as the full list and is replaced by
        /// UpdateSimulationFiles, staying in effect across calls.
        /// </summary>
        private string[] _selectedSimulationImageFiles;

        /// <summary>
        /// Handlers are attached to the wrapped module itself, so it raises the event directly;
        /// removal needs the same delegate instance that was added.
        /// </summary>
        public event Action<IManagedException> NotifyFeaturesInFault
        {
            add
            {
                _opticalModule.NotifyFeaturesInFault += value;
            }

            remove
            {
                _opticalModule.NotifyFeaturesInFault -= value;
            }
        }

        public ICameraModule CameraModule => _opticalModule.CameraModule;

        public ILedsBlock LedsBlock => _opticalModule.LedsBlock;

        public OpticalSimulation(IOpticalModule opticalModule, ISimulationInvoker invoker)
            : base(invoker)
        {
            _opticalModule = opticalModule;

            // Directory.GetFiles searches only the top folder with this overload and throws if the
            // folder does not exist, which makes construction fail.
            _simulationImageFiles = Directory.GetFiles(EnvironmentManager.QX700InstrumentControllerSimulationFolder.FullName, "*.tif").ToArray();
            _selectedSimulationImageFiles = _simulationImageFiles;
        }

        public ModuleStatus Status => _opticalModule.Status;

        public bool IsReady => _opticalModule.IsReady;

        public bool IsStopped => _opticalModule.IsStopped;

        public bool CameraInUse
        {
            get
            {
                return _opticalModule.CameraInUse;
            }

            set
            {
                _opticalModule.CameraInUse = value;
            }
        }

        /// <summary>
        /// The cast reaches ChangeStatus through IModuleBase; the null-conditional skips the call
        /// when no module was supplied.
        /// </summary>
        public void ChangeStatus(bool value, params object[] newStatus)
        {
            ((IModuleBase)_opticalModule)?.ChangeStatus(value, newStatus);
        }

        public void CheckStatus(MethodInfo methodInfo)
        {
            _opticalModule.CheckStatus(methodInfo);
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _opticalModule.PropertyChanged += value;
            }

            remove
            {
                _opticalModule.PropertyChanged -= value;
            }
        }

        public event Action<string, string, string, List<string>, int, int> ChamberImagesAvailable
        {
            add
            {
                _opticalModule.ChamberImagesAvailable += value;
            }

            remove
            {
                _opticalModule.ChamberImagesAvailable -= value;
            }
        }

        public event ParameterChangeHandler ParameterChanged
        {
            add
            {
                _opticalModule.ParameterChanged += value;
            }

            remove
            {
                _opticalModule.ParameterChanged -= value;
            }
        }

        public event Action<RawImage<byte>> NewImageAvailable
        {
            add
            {
                _opticalModule.NewImageAvailable += value;
            }

            remove
            {
                _opticalModule.NewImageAvailable -= value;
            }
        }

        public event Action<ExceptionPoco> ExceptionOccured
        {
            add
            {
                _opticalModule.ExceptionOccured += value;
            }

            remove
            {
                _opticalModule.ExceptionOccured -= value;
            }
        }

        public event Action<FlashLedsID, float, float, int, int> NewValueAutoAdjustLedPosition
        {
            add
            {
                _opticalModule.NewValueAutoAdjustLedPosition += value;
            }

            remove
            {
                _opticalModule.NewValueAutoAdjustLedPosition -= value;
            }
        }

        public event Action<AutoAdjustLedCurrentPoco> NewValueAutoAdjustLedCurrent
        {
            add
            {
                _opticalModule.NewValueAutoAdjustLedCurrent += value;
            }

            remove
            {
                _opticalModule.NewValueAutoAdjustLedCurrent -= value;
            }
        }

        public void Initialize()
        {
            // SimulateMethod gets the real initialization, routed through RoboticManager.Execute,
            // and two alternatives: Reference1 waits 500 ms and passes false with every
            // ModuleStatus value, Reference3 passes false with Not_Initialized and then true with
            // READY.
            SimulateMethod(
                () => RoboticManager.Execute(() => _opticalModule.Initialize()),
                SimulationReference.Reference1.Create(() =>
                {
                    Task.Delay(500).Wait();
                    // Enum.GetValues yields every defined ModuleStatus member, so a member added
                    // to the enum is included without changing this loop.
                    foreach (var status in Enum.GetValues(typeof(ModuleStatus)))
                    {
                        ChangeStatus(false, status);
                    }
                }),
                SimulationReference.Reference3.Create(() =>
                {
                    ChangeStatus(false, ModuleStatus.Not_Initialized);
                    ChangeStatus(true, ModuleStatus.READY);
                })
                );
        }

        public void StopAll()
        {
            _opticalModule.StopAll();
        }

        public RawImage<byte> TakePhoto(ChipChamberImages chamber, double flashTime, int gain, int currentLed, FlashLedsID? selectedLed = null)
        {
            // The image path is chosen before the wrapped TakePhoto runs, so ImageName already
            // holds it when the capture executes.
            GenerateFileName(chamber);
            return RoboticManager.Execute(() => _opticalModule.TakePhoto(chamber, flashTime, gain, currentLed, selectedLed));
        }

        /// <summary>
        /// Does nothing when the current selection is empty, leaving the driver's previous
        /// ImageName in place. With a chamber it prefers files whose path contains the tile suffix;
        /// otherwise, or when none match, it picks uniformly from the whole selection.
        /// </summary>
        private void GenerateFileName(ChipChamberImages chamber)
        {
            var countSelectedFiles = _selectedSimulationImageFiles.Length;
            var rgen = new Random();
            if (countSelectedFiles > 0)
            {
                string selectedFile = String.Empty;

                if (chamber != null)
                {
                    // The pattern includes the "_index_" prefix and "_raw.tif" suffix, so tile 3
                    // matches "..._index_3_raw.tif" but not "..._index_13_raw.tif", because "1"
                    // follows "_index_" there.
                    var matchsFiles = _selectedSimulationImageFiles.Where(f => f.Contains($"_index_{chamber.ChipCaptureInfos.Tile}_raw.tif")).ToArray();
                    var matchsFilesCount = matchsFiles.Length;
                    if (matchsFilesCount > 0)
                    {
                        selectedFile = matchsFiles[rgen.Next(matchsFilesCount)];
                    }
                }

                // Reached when the chamber is null or no file matched its tile.
                if (string.IsNullOrEmpty(selectedFile))
                {
                    selectedFile = _selectedSimulationImageFiles[rgen.Next(countSelectedFiles)];
                }

                // Stores the full path returned by Directory.GetFiles.
                _opticalModule.CameraModule.CameraBoardDriver.ImageName = selectedFile;
            }
        }

        public void PrepareCameraForCapture(ImageCapturedType imageType)
        {
            // The selection is narrowed before the wrapped module prepares, so every later capture
            // draws from files of this type.
            UpdateSimulationFiles(imageType);

            _opticalModule.PrepareCameraForCapture(imageType);
        }

        private void UpdateSimulationFiles(ImageCapturedType imageType)
        {
            try
            {
                // Each filter matches a backslash followed by a prefix, so it selects files whose
                // names start with that prefix under Windows path separators. Focus has no
                // trailing underscore, so any name starting with "Focus" matches. A filter that
                // matches nothing leaves an empty selection, and GenerateFileName then leaves
                // ImageName unchanged.
                switch (imageType)
                {
                    case ImageCapturedType.Standard:
                        _selectedSimulationImageFiles = _simulationImageFiles;
                        break;
                    case ImageCapturedType.FlatField:
                        _selectedSimulationImageFiles = _simulationImageFiles.Where(f => f.Contains("\\FlatField_")).ToArray();
                        break;
                    case ImageCapturedType.Scan:
                        _selectedSimulationImageFiles = _simulationImageFiles.Where(f => f.Contains("\\Scan_")).ToArray();
                        break;
                    case ImageCapturedType.Ratio:
                        _selectedSimulationImageFiles = _simulationImageFiles.Where(f => f.Contains("\\Ratio_")).ToArray();
                        break;
                    case ImageCapturedType.Focus:
                        _selectedSimulationImageFiles = _simulationImageFiles.Where(f => f.Contains("\\Focus")).ToArray();
                        break;
                    default:
                        _selectedSimulationImageFiles = _simulationImageFiles;
                        break;
                }
            }
            catch (Exception)
            {
                // Any failure while filtering falls back to the full file list.
                _selectedSimulationImageFiles = _simulationImageFiles;
            }
        }

        public void EndCameraCapture()
        {
            _opticalModule.EndCameraCapture();
        }

        public RawImage<float> GetIlluminationCorrectionMatrix(FlashLedsID indexLed)
        {
            return _opticalModule.GetIlluminationCorrectionMatrix(indexLed);
        }

        public void SetFeaturesInFault(IManagedException reason)
        {
            _opticalModule.SetFeaturesInFault(reason);
        }

        public void NotifyAllChamberImagesGenerated(string jobID, string chipID, string chamberID, List<string> channelsID, int numberOfTiles)
        {
            _opticalModule.NotifyAllChamberImagesGenerated(jobID, chipID, chamberID, channelsID, numberOfTiles);
        }

        public global::Robotic.RoboticCommand.IRoboticCmd WaitEndCmd(global::Robotic.RoboticCommand.IRoboticCmd cmd, int timeout, bool throwException = false)
        {
            return RoboticManager.Execute(() => _opticalModule.WaitEndCmd(cmd, timeout, throwException));
        }

        public void StartVideoStream(int currentInLed, FlashLedsID? selectedLed)
        {
            // The video stream always picks from the full list, and this also resets the selection
            // for captures that follow.
            UpdateSimulationFiles(ImageCapturedType.Standard);
            GenerateFileName(null);

            RoboticManager.Execute(() =>
                    _opticalModule.StartVideoStream(currentInLed, selectedLed)
            );
        }

        public void StopVideoStream()
        {
            _opticalModule.StopVideoStream();
        }

        public RawImage<byte> CaptureImage(int currentInLed, FlashLedsID? selectedLed)
        {
            // Unlike StartVideoStream, this keeps whatever selection the last capture-type update
            // left.
            GenerateFileName(null);

            return RoboticManager.Execute(() => _opticalModule.CaptureImage(currentInLed, selectedLed));
        }

        public void StoreCameraParameters(ParametersSet param)
        {
            _opticalModule.StoreCameraParameters(param);
        }

        public bool LoadIlluminationFiles(string directory, string serialNumber)
        {
            // The Reference1 alternative reports success without loading any illumination files.
            return SimulateMethod(
                () => RoboticManager.Execute(() => _opticalModule.LoadIlluminationFiles(directory, serialNumber)),
                SimulationReference.Reference1.Create(() =>
                {
                    return true;
                }));
        }

        public global::Robotic.RoboticCommand.IRoboticCmd AutoAdjustLedPosition(FlashLedsID LedID)
        {
            return RoboticManager.Execute(() => _opticalModule.AutoAdjustLedPosition(LedID));
        }

        public void StopAutoAdjustLedPositionSequence()
        {
            _opticalModule.StopAutoAdjustLedPositionSequence();
        }

        public float? GetAutoAdjustedLedPosition(FlashLedsID led)
        {
            return _opticalModule.GetAutoAdjustedLedPosition(led);
        }

        public double LedPowerMeasure(FlashLedsID LedId)
        {
            return _opticalModule.LedPowerMeasure(LedId);
        }

        public void MeasureRatioOnImage(RatioMeasurementParams ratioParams)
        {
            // Restricts the selection to Ratio files and picks one before the wrapped measurement
            // runs.
            UpdateSimulationFiles(ImageCapturedType.Ratio);
            GenerateFileName(null);

            _opticalModule.MeasureRatioOnImage(ratioParams);
        }

        public bool GetCalculatedRatioInfo(out float ratio, out RawImage<byte> ratioImage)
        {
            return _opticalModule.GetCalculatedRatioInfo(out ratio, out ratioImage);
        }

        public void StoreRatioImageParameter(float ratio)
        {
            _opticalModule.StoreRatioImageParameter(ratio);
        }

        public global::Robotic.RoboticCommand.IRoboticCmd AutoAdjustLedCurrent(FlashLedsID LedID)
        {
            return RoboticManager.Execute(() => _opticalModule.AutoAdjustLedCurrent(LedID));
        }

        public void StopAutoAdjustLedCurrentSequence()
        {
            _opticalModule.StopAutoAdjustLedCurrentSequence();
        }

        public bool GetRatioImageParameter(out float ratio)
        {
            return _opticalModule.GetRatioImageParameter(out ratio);
        }

        public void ExportOpticalParameters(string filename)
        {
            _opticalModule.ExportOpticalParameters(filename);
        }

        public void ImportOpticalParameters(string filename)
        {
            _opticalModule.ImportOpticalParameters(filename);
        }

        public void LoadParameters()
        {
            _opticalModule.LoadParameters();
        }
    }
}
