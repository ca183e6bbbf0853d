/*
 * Runs robot moves of the grabbed chip between its working-area location and the camera, tracks
 * busy flags and which chamber tile is on the camera, and works with the optical wrapper. Each
 * move sends a command and polls it every 200 ms until it leaves CmdInProgress. A failure is
 * reported in a message box on the UI thread and a success in the information bar. LED selection
 * is disabled during a move and EnableSelectedLed is called afterwards. A shared lock serializes
 * the chip moves with ForceSelectedLed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CommonDataEnumTypes;
using CommunicationPocos;
using GalvoTro.WPF.Core;
using UiWorkerThread = GalvoTro.WPF.Core.UiWorkerThread;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Resources.Helpers;

namespace ServiceSoftware.Helpers
{
    public class RobotPropertyWrapper : NotifierBase, IRobotPropertyWrapper
    {
        #region Members

        private readonly IInformationBar _informationBar;
        private readonly IOpticalPropertySetWrapper _opticalPropertySetWrapper;
        private readonly ICommunicationService _communicationService;
        private bool _absoluteMoveInProgress;
        private bool _relativeMoveInProgress;
        private bool _moveInProgress;
        private (RubyChamber, RubyTileImage)? _tileOnCamera;
        private RoboticLocation? _chipWALocation;
        /// <summary>
        /// Forwards subscriptions to the base PropertyChanged, so it fires for every Notify in this
        /// class.
        /// </summary>
        public event PropertyChangedEventHandler? RobotPropertyChanged
        {
	        add => PropertyChanged += value;
	        remove => PropertyChanged -= value;
        }

        private readonly object _lock = new object();
        #endregion

        #region IRobotPropertyWrapper

        public bool AbsoluteMoveInProgress
        {
            get => _absoluteMoveInProgress;
            set
            {
	            if (_absoluteMoveInProgress == value)
		            return;

                _absoluteMoveInProgress = value;
                Notify(nameof(AbsoluteMoveInProgress));
            }
        }

        public bool RelativeMoveInProgress
        {
            get => _relativeMoveInProgress;
            set
            {
	            if (_relativeMoveInProgress == value)
		            return;

                _relativeMoveInProgress = value;
                Notify(nameof(RelativeMoveInProgress));
            }
        }

        public bool ProcessInProgress
        {
            get => _moveInProgress;
            set
            {
	            if (_moveInProgress == value)
		            return;
                _moveInProgress = value;
                Notify(nameof(ProcessInProgress));
            }
        }

        public (RubyChamber, RubyTileImage)? TileOnCamera
        { 
	        get => _tileOnCamera;
	        set
	        {
		        if (_tileOnCamera == value)
			        return;

		        _tileOnCamera = value;
		        Notify(nameof(TileOnCamera));
	        }
        }

        public RoboticLocation? ChipWALocation
        { 
	        get => _chipWALocation;
	        set 
	        {
                if (_chipWALocation == value)
	                return;
		        
                _chipWALocation = value;
                Notify(nameof(ChipWALocation));
	        }
        }



        #endregion

        /// <summary>
        /// Assigning these defaults through the setters raises no notification, because the fields
        /// already hold these values.
        /// </summary>
        public RobotPropertyWrapper(IOpticalPropertySetWrapper opticalPropertySetWrapper,
                                    IInformationBar informationBar,
                                    ICommunicationService communicationService)
        {
            _opticalPropertySetWrapper = opticalPropertySetWrapper;
            _informationBar = informationBar;
            _communicationService = communicationService;

            AbsoluteMoveInProgress = false;
            RelativeMoveInProgress = false;
            ProcessInProgress = false;

            TileOnCamera = null;
            ChipWALocation = null;
        }

        /// <summary>
        /// ChipWALocation is overwritten before the busy check, so even a call that returns early
        /// changes it.
        /// </summary>
        public void MoveChipTileToCamera(RoboticLocation locationWT, RubyChamber chamber, RubyTileImage image)
        {
            ChipInPinchPoco chipInPinch = _communicationService.GetChipInPinchState();
            // A chip already in the pinch reports its own WA location, and that location takes
            // precedence over locationWT.
            if (chipInPinch.ChipInPinchState)
                ChipWALocation = chipInPinch.WALocation;
            else
                ChipWALocation = locationWT;



            // Only AbsoluteMoveInProgress is checked here. The check is outside the lock, so
            // callers that pass it at the same time run one after the other.
            if (AbsoluteMoveInProgress)
                return;

            lock (_lock)
            {
                try
                {
                    AbsoluteMoveInProgress = true;
                    _opticalPropertySetWrapper.IsSelectedLedEnabled = false;

                    // With no LED selected, the tile is moved with a Z offset of 0.
                    float zOffset = _opticalPropertySetWrapper.SelectedLed == null ? 0.0f : _opticalPropertySetWrapper.SelectedLed.ZOffsetScan;

                    // ChipWALocation!.Value throws when the pinch state gave no location; the
                    // catch below reports it, and TileOnCamera then stays unchanged.
                    RoboticCmdPoco cmd = _communicationService.MoveRubyTileToCamera(ChipWALocation!.Value, chamber, image, zOffset);

                    while (cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
                    {
                        Thread.Sleep(200);
                        cmd = _communicationService.CheckRobotCmdStatus(cmd);
                    }

                    if (cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
                    {
                        Trace.TraceError($"{nameof(MoveChipTileToCamera)} {cmd.ErrorMessage}");
                        UiWorkerThread.UiThreadDispatcher.Dispatch(() => { _ = new CustomMessageBox("Error", cmd.ErrorMessage ?? "", nameof(MoveChipTileToCamera), MessageButtons.Ok, MessageType.Error).ShowDialog(); });
                        TileOnCamera = null;
                    }
                    else
                    {
                        _informationBar.Enqueue("Chip moved");
                        // TileOnCamera is set only after a successful move and is cleared on a
                        // reported failure.
                        TileOnCamera = (chamber, image);
                    }
                }
                catch (Exception e)
                {
                    ExceptionListener.ManageException(e, nameof(MoveChipTileToCamera));
                }
                finally
                {
                    AbsoluteMoveInProgress = false;
                    // Re-enables LED selection only if the Optical feature is Available.
                    _opticalPropertySetWrapper.EnableSelectedLed();
                }
            }
        }

        /// <summary>
        /// With no WA location reported, the chip is treated as not out: the tile is cleared and no
        /// move is sent.
        /// </summary>
        public void MoveChipBackToWA()
        {
            ChipInPinchPoco chipInPinch = _communicationService.GetChipInPinchState();

            ChipWALocation = chipInPinch.WALocation;

            if (ChipWALocation == null)
            {
                TileOnCamera = null;
                return;
            }


            // Refuses while any of the three busy flags is set.
            if (AbsoluteMoveInProgress || RelativeMoveInProgress || ProcessInProgress)
                return;

            lock (_lock)
            {
                try
                {
                    AbsoluteMoveInProgress = true;
                    _opticalPropertySetWrapper.IsSelectedLedEnabled = false;

                    RoboticCmdPoco cmd = _communicationService.MoveChipBackToWA(ChipWALocation!.Value);
                    // Both values are cleared right after the command is sent, before its result
                    // is known, so they stay null after a failed move too.
                    ChipWALocation = null;
                    TileOnCamera = null;
                    while (cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
                    {
                        Thread.Sleep(200);
                        cmd = _communicationService.CheckRobotCmdStatus(cmd);
                    }

                    if (cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
                    {
                        Trace.TraceError($"{nameof(MoveChipBackToWA)} {cmd.ErrorMessage}");
                        UiWorkerThread.UiThreadDispatcher.Dispatch(() => { _ = new CustomMessageBox("Error", cmd.ErrorMessage ?? "", nameof(MoveChipBackToWA), MessageButtons.Ok, MessageType.Error).ShowDialog(); });
                    }
                    else
                    {
                        _informationBar.Enqueue("Chip moved");
                    }
                }
                catch (Exception e)
                {
                    ExceptionListener.ManageException(e, nameof(MoveChipBackToWA));
                }
                finally
                {
                    AbsoluteMoveInProgress = false;
                    _opticalPropertySetWrapper.EnableSelectedLed();
                }
            }
        }

        /// <summary>
        /// Waits on the same lock as the chip moves, so the new selection's moves start only after
        /// any running chip move ends. An ID not in LedsList selects null.
        /// </summary>
        public void ForceSelectedLed(FlashLedsID flashLed)
        {
            lock (_lock)
            {
                _opticalPropertySetWrapper.SelectedLed = _opticalPropertySetWrapper.LedsList.FirstOrDefault(a => a.FlashLedID == flashLed);
            }
        }

        ~RobotPropertyWrapper()
        {
        }
    }
}
