/*
 * Runs the scanning work action for one chip. It looks the chip up by the order's barcode and
 * scans only if the chip is waiting for scanning or already scanning. It parses the chip's scan
 * program, computes an ordered tile path and walks it: for each tile the robot moves the chip
 * while the LED block moves, then each LED of the tile adjusts Z, takes a photo and starts a
 * background correction task. Once a chamber's tiles have all been visited, a chamber task waits
 * for those corrections, marks the chamber OK and notifies the optical module. After the loop, the
 * chip is dropped back on its tray while, in parallel, all chamber tasks are awaited and the chip
 * state is set. EndExecuteManufacturingOrder then releases the NCT request and the optical booking
 * and asks the priority manager for the next action.
 */
using System.Diagnostics;

using CommonData;
using CommonData.Data;
using CommonData.Interfaces;
using CommonData.Managers;
using CommonData.Managers.EnvironmentHelpers;
using CommonData.Managers.XMLParser;

using CommonException;
using CommonException.Data;

using DalFacade.Library;
using DalFacade.Library.Interfaces;
using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;
using Robotic.ImageHelpers;
using Supervision.Management.ETA;
using Supervision.Management.Managers;
using static Supervision.Management.ETA.ETAManager;
using Supervision.Management.WorkActions.Helpers;
using static Supervision.Management.WorkActions.Helpers.ScanPath;

namespace Supervision.Management.WorkActions
{
  /// <summary>
  /// ScanChip is a manufacturing order
  /// </summary>
  public sealed class ScanChip : WorkActionBase
  {

    #region Fields
    /// <summary>
    /// Hardware modules and managers injected by the constructor; being readonly, none is
    /// reassigned after construction.
    /// </summary>
    private readonly Robotic.IGlobalInstrument _globalInstrument;
    private readonly Robotic.Robot.IRobot _robot;
    private readonly Robotic.Optical.IOpticalModule _opticalModule;
    private readonly IImageFileManager _imageFileManager;
    private readonly Robotic.Optical.ILedsBlock _ledBlock;
    private readonly ILocationManager _locationManager;
    private readonly IPriorityManager _priorityManager;
    private readonly IMetaDataInstrument _metaDataInstrument;
    #endregion

    #region Properties
    /// <summary>
    /// Name of the ManufacturingOrder  
    /// </summary>
    public override CommonDataEnumTypes.WorkActionName Name { get; } = CommonDataEnumTypes.WorkActionName.ScanChip;
    #endregion

    #region Constructors

    /// <summary>
    /// ScanChip constructor
    /// </summary>
    /// <param name="errorManager"></param>
    /// <param name="dalSupervisionFacade"></param>
    /// <param name="manufacturingOrderDatasManager"></param>
    /// <param name="estimTimeManager"></param>
    /// <param name="priorityManager"></param>
    /// <param name="globalInstrument"></param>
    /// <param name="robot"></param>
    /// <param name="opticalModule"></param>
    /// <param name="imageFileManager"></param>
    /// <param name="metaDataInstrument"></param>
    /// <param name="ledBlock"></param>
    /// <param name="locationManager"></param>
    public ScanChip(IErrorManager errorManager, IDalSupervisionFacade dalSupervisionFacade, IManufacturingOrderDatasManager manufacturingOrderDatasManager, IEstimTimeManager estimTimeManager, IPriorityManager priorityManager, Robotic.IGlobalInstrument globalInstrument, Robotic.Robot.IRobot robot, Robotic.Optical.IOpticalModule opticalModule, IImageFileManager imageFileManager, IMetaDataInstrument metaDataInstrument, Robotic.Optical.ILedsBlock ledBlock, ILocationManager locationManager) : base(errorManager, dalSupervisionFacade, manufacturingOrderDatasManager, estimTimeManager)
    {
      _globalInstrument = globalInstrument;
      _robot = robot;
      _opticalModule = opticalModule;
      _imageFileManager = imageFileManager;
      _metaDataInstrument = metaDataInstrument;
      _ledBlock = ledBlock;
      _locationManager = locationManager;
      _priorityManager = priorityManager;
      // Sets the estimate manager used by the timing and trace calls in ExecuteManufacturingOrder.
      EstimTimeManager = estimTimeManager;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Execute Work Action with all Errors Management
    /// </summary>
    /// <param name="manufacturingOrder"></param>
    /// <returns></returns>
    public override CommonDataEnumTypes.ManufacturingOrderEndingState ExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
    {
      Trace.TraceInformation($"Execute {Name}", $"manufacturingOrder={manufacturingOrder}", "Datas=" + _manufacturingOrderDatasManager.GetDatasStringForTrace(manufacturingOrder));
      // Reference time taken before any work and passed to TraceWorkActionEnd at the end.
      double time = EstimTimeManager.TimeRef();

      // Counters captured by the lambdas below and reported in the end trace: imageCount rises
      // once per photo taken and ledCount is the channel count of the scan program.
      int imageCount = 0;
      int ledCount = 0;

      string chipBarcode = _manufacturingOrderDatasManager.GetChipBarCode(manufacturingOrder);
      DalFacade.Library.Interfaces.SupervisionPoco.IChipDal chip = _locationManager.GetChip(chipBarcode);

      // In any other chip state the whole scan is skipped, yet the method still runs
      // EndExecuteManufacturingOrder and returns Success.
      if (chip.State == CommonDataEnumTypes.ChipState.WaitForScanning || chip.State == CommonDataEnumTypes.ChipState.Scanning)
      {
        EstimTimeManager.UpdateChipStepRealTimeStart(chipBarcode, TaskStep.Scanning);

        // Tray the chip is taken from for each tile and dropped back on after scanning.
        CommonDataEnumTypes.RoboticLocation workingTrayLocation = chip.CurrentLocation.Value;

        // Every chamber of the chip's kind starts as NotDone and is pushed to the location manager
        // before scanning; the same dictionary is then updated chamber by chamber.
        Dictionary<string, CommonDataEnumTypes.ChipFlags> scanningStatusChambers = CreateScanningStatusChambers(chip.BarCode, chip.Kind, CommonDataEnumTypes.ChipFlags.NotDone);

        // Tiles per chamber is the member count of the tile enum for the chip kind: Ruby uses
        // RubyTileImage and any other kind uses S4NiOTileImage. With 4 tile names, for example,
        // every fourth tile closes a chamber.
        int maxTiles = chip.Kind == CommonDataEnumTypes.ChipType.Ruby ? Enum.GetNames(typeof(CommonDataEnumTypes.RubyTileImage)).Length : Enum.GetNames(typeof(CommonDataEnumTypes.S4NiOTileImage)).Length;
        // Chamber tasks gathered during the loop and awaited after it, even when the loop stops
        // early.
        List<Task> taskChambersList = new();

        // Parsing, moving and capturing all run inside the error manager; a return inside this
        // lambda leaves only the lambda, so execution goes on at the stop check after it.
        _errorManager.Handle(() =>
                {
                  Trace.TraceInformation($"Start {Name} ", $"manufacturingOrder={manufacturingOrder}", $"chipId:{chipBarcode}");
                  // --------------------- Parse Scanning form ----------------------------------------------------------------
                  ParserXML parser = new ParserXML();
                  // The chip's scan program is XML; its channels give ledCount and feed the tile
                  // path computation.
                  parser.ParseXMLContentToScanningProgram(chip.ScanProgram);

                  ScanningForm scanningForm = parser.ScanningProgram;
                  ledCount = scanningForm.Channels.Count;

                  // The chip is marked Scanning before the path is computed, so it keeps that
                  // state if path computation fails.
                  _locationManager.UpdateChipStatus(chipBarcode, CommonDataEnumTypes.ChipState.Scanning);

                  // ----------------------- Compute Image Path --------------------------------------------------------------
                  List<TilePathInfos> chipScanningTilePathInfos;
                  // A path computation failure is traced with the chip id and rethrown unchanged
                  // to the error manager.
                  try
                  {
                    // The path depends on the chip kind, the scan form, the LED features, the last
                    // hardware LED position and the mask of chambers to scan.
                    chipScanningTilePathInfos = ScanPath.ComputeImagePathOrder(chip.Kind, scanningForm, _ledBlock.LedsFeatures, _ledBlock.LastMoveHwLedPos, chip.ChambersMaskToScan.Value);
                  }
                  catch
                  {
                    Trace.TraceInformation($"{Name}-ComputeImagePath", $"manufacturingOrder={manufacturingOrder}", $"chipId:{chipBarcode}");
                    throw;
                  }
                  // ----------------------- Parse Image Path ----------------------------------------------------------------

                  try
                  {
                    // Z offset already applied to the robot; each LED's offset is applied as a
                    // difference from it, and it is passed to the chip move so the next tile keeps
                    // it.
                    float previousOffset = 0;

                    _opticalModule.PrepareCameraForCapture(CommonData.EnumTypes.ImageCapturedType.Scan);
                    // The camera stays flagged in use until the error-managed block returns and
                    // the flag is cleared further down.
                    _opticalModule.CameraInUse = true;

                    ChipChamberImages chamber = null;
                    // Tiles seen in the current chamber; at zero a new chamber holder and tile
                    // task list start, so grouping relies on the path listing each chamber's tiles
                    // consecutively, maxTiles at a time.
                    int tilesNumberPerChamber = 0;
                    List<Task> taskTileList = null;
                    for (int imagePathIndex = 0; imagePathIndex < chipScanningTilePathInfos.Count; imagePathIndex++)
                    {
                      TilePathInfos tile = chipScanningTilePathInfos[imagePathIndex];

                      // Debut du scan de la chambre
                      if (tilesNumberPerChamber == 0)
                      {
                        chamber = new ChipChamberImages();
                        taskTileList = new List<Task>();
                      }

                      List<string> ledsAndExpositionTime = new();
                      // One trace entry per LED, joined with "|" in the tile trace below.
                      tile.Leds.ForEach(l => ledsAndExpositionTime.Add($"LedId:{l.ledId}-ExposureTime:{l.exp}"));

                      Trace.TraceInformation("ScanPath-Tile", $"chipId:{chipBarcode}", $"{tile.ChamberName ?? ""}", $"Tile:{tile.TileIndex}", $"{string.Join("|", ledsAndExpositionTime) ?? ""}");

                      // Move Robot and Move LedBlock
                      Trace.TraceInformation("ScanPath-Tile", "Execute Robot Move and Led Block Move in parallel");

                      CommonException.ManagedException parallelException = null;

                      // Robot and LED block moves run at the same time and both block until done;
                      // a ManagedException from either is kept and rethrown once both finish,
                      // while any other exception leaves Parallel.Invoke wrapped in an
                      // AggregateException.
                      Parallel.Invoke(() =>
                      {
                        try
                        {
                          _robot.GrabAndMoveChipToTile(workingTrayLocation, tile.Location, 0f, previousOffset, CommonDataEnumTypes.CallingMode.Blocking, true);
                          // The chip location is recorded only after the robot move succeeds.
                          _locationManager.UpdateChipCurrentLocation(chipBarcode, tile.Location);
                        }
                        catch (ManagedException ex)
                        {
                          parallelException = ex;
                        }
                      },
                     () =>
                     {
                       try
                       {
                         // The block is positioned for the tile's first LED only, at its parameter
                         // position plus backlash compensation; First throws if the tile lists no
                         // LED.
                         CommonDataEnumTypes.FlashLedsID firstLedId = tile.Leds.First().ledId;
                         float targetPosition = _ledBlock.GetLedPositionParameter(firstLedId) + _ledBlock.BacklashCompensation;
                         _opticalModule.LedsBlock.MoveLedOnPosition(firstLedId, targetPosition, CommonDataEnumTypes.CallingMode.Blocking, true);
                       }
                       catch (ManagedException ex)
                       {
                         parallelException = ex;
                       }
                     });

                      if (parallelException != null)
                      {
                        throw parallelException;
                      }

                      // Each LED of a tile is one channel image: Z is adjusted, a photo is taken
                      // and a correction task is queued.
                      foreach ((CommonDataEnumTypes.FlashLedsID ledId, int exposureTime) led in tile.Leds)
                      {
                        CommonDataEnumTypes.FlashLedsID ledId = led.ledId;
                        int currentLedmA = _ledBlock.LedsFeatures[led.ledId].Current;
                        int gain = _ledBlock.LedsFeatures[led.ledId].Gain;
                        int voltage = _ledBlock.LedsFeatures[led.ledId].Voltage;
                        float zOffset = _ledBlock.LedsFeatures[led.ledId].ZOffset;

                        // A relative Z move: with a previous offset of 0.2 and an LED offset of
                        // 0.5, Z moves by +0.3; a next LED at 0.1 then moves it by -0.4.
                        float deltaZOffset = zOffset - previousOffset;

                        (float, float, float) positions = _robot.GetCurrentPositionMm();
                        _robot.AxisDrivers.Z.AbsoluteMoveMm(positions.Item3 + deltaZOffset, CommonDataEnumTypes.CallingMode.Blocking, true);
                        previousOffset = zOffset;

                        Trace.TraceInformation("ScanPath-Channel", $"chipId:{chipBarcode}", $"{tile.ChamberName ?? ""}", $"{tile.TileIndex}", $"ledId={ledId}", $"currentLedmA={currentLedmA}", $"ExposureTime={led.exposureTime}", $"gain={gain}", $"ZOffset={zOffset}");

                        // Meta data
                        RawImage<byte> rawTileImage = null;
                        bool isCaptureError = false;
                        // Overwritten for each LED, so the holder carries the latest capture's
                        // tile and channel; LaunchImageCorrection copies it before it first awaits
                        // for this reason.
                        chamber.ChipCaptureInfos = new ChipCaptureInfos()
                        {
                          Barcode = chipBarcode,
                          ChamberName = tile.ChamberName,
                          Channel = led.ledId,
                          Tile = tile.TileIndex,
                          ExposureTime = led.exposureTime,
                          Gain = gain,
                        };

                        // Metadata Instance Creation
                        ImageScanChipMetaData imageMetaDatas = new (_metaDataInstrument);

                        // Set Common Metadata 
                        imageMetaDatas.SetMetadataChipInfo(chipBarcode, tile.ChamberName.ToString(), tile.TileIndex.ToString(), chip.JobId);
                        // Any exception leaving the inner error-managed block is traced and
                        // flagged here and not rethrown, so the LED loop goes on.
                        try
                        {
                          (float, float, float) positionMm = _robot.GetRoboticLocationPosition(tile.Location);
                          imageMetaDatas.SetMetadataRoboticInfo(positionMm.Item1, positionMm.Item2, positionMm.Item3);

                          // Take Photo
                          _errorManager.Handle(
                            () =>
                              {
                                // An LED temperature out of range aborts this capture before the
                                // photo is taken.
                                if (_opticalModule.LedsBlock.IsLedTemperatureOutOfRange)
                                {
                                  throw new ManagedException(ErrorCodes.AbnormalLedTemperature, "Optical module failure");
                                }

                                rawTileImage = _opticalModule.TakePhoto(chamber, (double)led.exposureTime, gain, currentLedmA, ledId);

                                // Image Processing
                                imageCount++;
                                // The photo is counted before this check, so after a controller
                                // stop it is still reported, but no correction task is queued for
                                // it.
                                if (_globalInstrument.StopControllerAsked)
                                {
                                  return;
                                }

                                RawImage<float> illuminationCorrectionMatrix = _opticalModule.GetIlluminationCorrectionMatrix(ledId);

                                // The correction runs in the background; its task joins this
                                // chamber's list, so the chamber notification waits for it.
                                taskTileList.Add(LaunchImageCorrection(rawTileImage, chamber, illuminationCorrectionMatrix, imageMetaDatas));
                              },
                            new ErrorContext(ContextReference.ScanChip, manufacturingOrder));
                        }
                        catch (Exception ex)
                        {

                          Trace.TraceError("Error during capture", $"chipId:{chipBarcode}", $"{tile.ChamberName ?? ""}", $"{tile.TileIndex}", $"{ledId}");
                          isCaptureError = true;
                        }
                        finally
                        {
                          // In debug mode the raw image is saved even after an error, with the
                          // capture-error flag; rawTileImage is null when no photo was taken.
                          if (EnvironmentManager.DebugModeUsed())
                          {
                            _imageFileManager.SaveChipRawImage(rawTileImage, isCaptureError, chamber.ChipCaptureInfos, imageMetaDatas);
                          }
                        }


                        // After each LED, a user Stop All throws, a controller stop leaves the
                        // whole scan lambda, and a chip marked Failed only breaks the LED loop;
                        // the same checks after the tile then end the scan.
                        if (_opticalModule.IsStopped)
                        {
                          throw new ManagedException(ErrorCodes.StopAllRequestedByUser, "The Stop All is requested");
                        }
                        else if (_globalInstrument.StopControllerAsked)
                        {
                          return;
                        }
                        else if (_locationManager.GetChip(chipBarcode).State == CommonDataEnumTypes.ChipState.Failed)
                        {
                          break;
                        }
                      }

                      // After maxTiles tiles the chamber is complete: its task list goes to a
                      // chamber task and the counter resets, so the next tile opens a new chamber.
                      tilesNumberPerChamber++;
                      if (tilesNumberPerChamber == maxTiles)
                      {
                        tilesNumberPerChamber = 0;
                        Task task = NotifyChamberState(tile, chip, scanningStatusChambers, maxTiles, taskTileList);
                        taskChambersList.Add(task);
                      }

                      if (_opticalModule.IsStopped)
                      {
                        throw new ManagedException(ErrorCodes.StopAllRequestedByUser, "The Stop All is requested");
                      }
                      else if (_globalInstrument.StopControllerAsked)
                      {
                        return;
                      }
                      else if (_locationManager.GetChip(chipBarcode).State == CommonDataEnumTypes.ChipState.Failed)
                      {
                        return;
                      }
                    }
                  }
                  finally
                  {
                    // The camera capture is ended whether the loop finishes, returns early or
                    // throws.
                    _opticalModule.EndCameraCapture();
                  }
                  // -------------------- End Manage Acquisition Process
                },
                new ErrorContext(ContextReference.ScanChip, manufacturingOrder));

        // After a controller stop the chip is not dropped back and the method returns Failed
        // without running EndExecuteManufacturingOrder.
        if (_globalInstrument.StopControllerAsked)
        {
          _opticalModule.CameraInUse = false;
          return CommonDataEnumTypes.ManufacturingOrderEndingState.Failed;
        }

        // Returning the chip to its tray runs in parallel with waiting for the chamber tasks.
        Parallel.Invoke(new List<Action>
            {
              () =>
              {
                _errorManager.Handle(() =>
                                      {
                                        _robot.MoveDropHeldChip(workingTrayLocation, CommonDataEnumTypes.MovementSet.ScanChip, 0f, CommonDataEnumTypes.CallingMode.Blocking, true);
                                      },
                                      new ErrorContext(ContextReference.MoveChip, manufacturingOrder));

                _locationManager.UpdateChipCurrentLocation(chipBarcode, workingTrayLocation);
              },
              () =>
              {
                // Each chamber task itself waits on its own correction tasks, so every correction
                // queued for a completed chamber has finished before the chip state is written.
                Task.WaitAll(taskChambersList.ToArray());
                // The chip ends Failed if the optical module was stopped and Completed otherwise.
                CommonDataEnumTypes.ChipState chipState = _opticalModule.IsStopped ? CommonDataEnumTypes.ChipState.Failed : CommonDataEnumTypes.ChipState.Completed;
                _locationManager.UpdateChipStatus(chipBarcode, chipState);
              }
            }.ToArray());
      }

      // Cleared on every path that reaches the end, including a skipped scan.
      _opticalModule.CameraInUse = false;

      EndExecuteManufacturingOrder(manufacturingOrder);

      EstimTimeManager.UpdateChipStepRealTimeEnd(chipBarcode, TaskStep.Scanning);
      // The chamber mask is traced as four hex digits, e.g. 0x00FF.
      EstimTimeManager.TraceWorkActionEnd($"{Name}", time, $"ChipBarCode={chipBarcode}", $"MaskToScan=0x{chip.ChambersMaskToScan.Value:X4}", $"ledCount={ledCount}", $"ImageCount={imageCount}");

      Trace.TraceInformation($"Execute {Name}", $"return={CommonDataEnumTypes.ManufacturingOrderEndingState.Success}");
      return CommonDataEnumTypes.ManufacturingOrderEndingState.Success;
    }


    /// <summary>
    /// Process at order end
    /// </summary>
    /// <param name="manufacturingOrder"></param>
    public override void EndExecuteManufacturingOrder(IManufacturingOrder manufacturingOrder)
    {
      // Clears the NCT's in-process request, releases the optical booking and lets the priority
      // manager choose the next request; ExecuteManufacturingOrder calls it on its normal return
      // path.
      string chipBarcode = _manufacturingOrderDatasManager.GetChipBarCode(manufacturingOrder);
      DalFacade.Library.Interfaces.SupervisionPoco.IChipDal chip = _locationManager.GetChip(chipBarcode);

      _locationManager.SetNctInProcess(chip.NctId.Value, CommonDataEnumTypes.InProcessNctRequestAction.NoProcess);
      _locationManager.UnbookOptical();
      _priorityManager.DetermineNextRequestAction();
    }

    /// <summary>
    /// Check that the chip is on a working tray of the plate in the working area
    /// </summary>
    /// <param name="manufacturingOrder"></param>
    /// <returns></returns>
    public override bool Prerequisite(IManufacturingOrder manufacturingOrder)
    {
      // True only when an NCT is in the working area, the chip is on a working tray and the chip
      // belongs to that NCT.
      string chipBarcode = _manufacturingOrderDatasManager.GetChipBarCode(manufacturingOrder);
      DalFacade.Library.Interfaces.SupervisionPoco.IChipDal chip = _locationManager.GetChip(chipBarcode);
      DalFacade.Library.Interfaces.SupervisionPoco.INctDal nct = _locationManager.GetNct(CommonDataEnumTypes.LoaderLocation.WorkingArea);

      if (nct == null)
      {
        return false;
      }

      // The tray test is a range check from WorkingTray_1 to WorkingTray_3, so it relies on the
      // enum order of RoboticLocation.
      if (chip.CurrentLocation < CommonDataEnumTypes.RoboticLocation.WorkingTray_1 || chip.CurrentLocation > CommonDataEnumTypes.RoboticLocation.WorkingTray_3)
      {
        return false;
      }

      return chip.NctId == nct.Id;
    }

    /// <summary>
    /// Runs on a pool thread: it waits for the chamber's correction tasks, marks the chamber OK in
    /// the shared status map, then tells the optical module that all images of the chamber have
    /// been generated.
    /// </summary>
    private async Task NotifyChamberState(TilePathInfos tile, DalFacade.Library.Interfaces.SupervisionPoco.IChipDal chip, Dictionary<string, CommonDataEnumTypes.ChipFlags> scanningStatusChamber, int numberOfTiles, List<Task> taskTileList)
    {
      string barcodeLocal = chip.BarCode;
      string nameChamberLocal = tile.ChamberName;
      // Refers to the caller's dictionary and is not a copy, so every chamber task updates one
      // shared status map.
      Dictionary<string, CommonDataEnumTypes.ChipFlags> statusLocal = scanningStatusChamber;
      // Copy that fixes the set of tasks awaited for this chamber.
      List<Task> taskChamber = new List<Task>(taskTileList);

      await Task.Run(() =>
      {
        Task.WaitAll(taskChamber.ToArray());
        UpdateChipChamberScanningStatus(barcodeLocal, nameChamberLocal, CommonDataEnumTypes.ChipFlags.OK, statusLocal);

        // Channels come from the chamber's last tile, as the numeric LED ids, e.g. an id with
        // value 3 gives "3".
        List<string> channels = tile.Leds.Select(a => ((int)a.ledId).ToString()).ToList();


        _opticalModule.NotifyAllChamberImagesGenerated(chip.JobId, chip.BarCode, tile.ChamberName, channels, numberOfTiles);
      });
    }

    /// <summary>
    /// Copies the capture infos and dark images into a new holder before the first await, because
    /// the caller overwrites ChipCaptureInfos for the next LED. Then, on a pool thread, it corrects
    /// the image, stores it under its tile and channel, and saves it whether or not the correction
    /// failed.
    /// </summary>
    static async Task LaunchImageCorrection(RawImage<byte> tileImage, ChipChamberImages chamber, RawImage<float> illuminationCorrectionMatrix, ImageScanChipMetaData imageMetaData)
    {
      RawImage<byte> tileImageLocal = tileImage;
      ChipChamberImages chamberLocal = new ChipChamberImages()
      {
        ChipCaptureInfos = chamber.ChipCaptureInfos,
        DarkImages = chamber.DarkImages
      };

      await Task.Run(() =>
      {
        RawImage<byte> correctTileImage = null;
        bool isCorrectionError = false;
        using (ImageProcessingManager _imageProcessingManager = new ())
        using (ImageFileManager imageFileManager = new ())
        {
          try
          {
            // Find the relevant Dark Image in dictionary
            RawImage<byte> darkImage = chamberLocal.GetDarkImage((double)chamberLocal.ChipCaptureInfos.ExposureTime);
            // The exposure, gain, LED id, current and voltage of the raw image are copied back
            // onto the corrected image below, so they stay with it.
            correctTileImage = _imageProcessingManager.ApplyCorrectionOnImage(tileImageLocal, darkImage, illuminationCorrectionMatrix);

            // Reapply Photo original characteristics to corrected image - Metadata to keep
            correctTileImage.Exposure = tileImage.Exposure;
            correctTileImage.Gain = tileImage.Gain;
            correctTileImage.LedID = tileImage.LedID;
            correctTileImage.Current = tileImage.Current;
            correctTileImage.Voltage = tileImage.Voltage;

            chamberLocal.StoreCorrectedImage(chamberLocal.ChipCaptureInfos.Tile, (int)chamberLocal.ChipCaptureInfos.Channel, correctTileImage);
          }
          catch (Exception)
          {
            Trace.TraceError("Error during image correction", $"chipId:{chamberLocal.ChipCaptureInfos.Barcode}", $"{chamberLocal.ChipCaptureInfos.ChamberName ?? ""}", $"{chamberLocal.ChipCaptureInfos.Tile}", $"{chamberLocal.ChipCaptureInfos.Channel}");
            isCorrectionError = true;
          }
          finally
          {
            {
              // Always saved, with the error flag; after a failed correction the image passed is
              // null.
              imageFileManager.SaveChipCorrectedImage(correctTileImage, isCorrectionError, chamberLocal.ChipCaptureInfos, imageMetaData);
            }
          }
        }
      });
    }

    /// <summary>
    /// Keys are the chamber enum names for the chip kind, so none is duplicated; all get the given
    /// flag, and the map is pushed to the location manager before being returned.
    /// </summary>
    private Dictionary<string, CommonDataEnumTypes.ChipFlags> CreateScanningStatusChambers(string barcode, CommonDataEnumTypes.ChipType typeChip, CommonDataEnumTypes.ChipFlags flag)
    {
     	Dictionary<string, CommonDataEnumTypes.ChipFlags> scanningStatusChambers = (typeChip == CommonDataEnumTypes.ChipType.Ruby ? 
                                                                  Enum.GetNames(typeof(CommonDataEnumTypes.RubyChamber)) :
                                                                       Enum.GetNames(typeof(CommonDataEnumTypes.S4NiOChamber)))
                                                                       .ToDictionary(t => t.ToString(), t => flag);

                                                                  _locationManager.UpdateChipChamberScanningStatus(barcode, scanningStatusChambers);

                                                                  return scanningStatusChambers;
                                                                }
    
    /// <summary>
    /// Changes one chamber's flag in the shared map, then pushes the whole map to the location
    /// manager.
    /// </summary>
    private void UpdateChipChamberScanningStatus(string barcode, string chamberName, CommonDataEnumTypes.ChipFlags flag, Dictionary<string, CommonDataEnumTypes.ChipFlags> scanningStatusChambers)
    {
      scanningStatusChambers[chamberName] = flag;
      _locationManager.UpdateChipChamberScanningStatus(barcode, scanningStatusChambers);
    }
    #endregion
  }
}
