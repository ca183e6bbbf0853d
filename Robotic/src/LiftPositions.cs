using System;
using System.Collections.Generic;

using CommonDataEnumTypes;

using CommonException;
using CommonException.Data;

using Parameters.Interface;

using System.Diagnostics;
namespace Robotic
{
    namespace Loading
    {
        /// <summary>
        /// Holder for Loading lift axis positions 
        /// </summary>
        public class LiftPositions : Dictionary<LiftLocation, IParamPosition>, ILiftPositions
        {
            /// <summary>
            /// Lift Parameter path
            /// </summary>
            private const string _paramPath = "Loading.Lift.Positions";
            private const string HomeSearchInitialePosition = "Loading.LiftAxis.HomeSearchInitialPosition";

            #region Fields
            private IParametersManager _parametersManager;
            #endregion

            #region Private Parameters
            /// <summary>
            /// Distance between slots
            /// </summary>
            private float _deltaSlot;
            /// <summary>
            ///  Return the offset to add to a Lift position for Z axis position to relocate Fork in Up position
            /// </summary>
            private float _distanceLiftForkUpDown;
            #endregion

            #region Read-Only Parameters
            public float DistanceLiftForkUpDown => _distanceLiftForkUpDown;
            private float DeltaSlot => _deltaSlot;
            #endregion

            #region Positions

            /// <summary>
            /// Adjustable position (Is modifiable by user)
            /// </summary>
            private IParamPosition _zSlot1;

            private IParamPosition ZSlot1
            {
                get => _zSlot1;
                set
                {
                    _zSlot1 = value;
                    ComputeAdjustablesParameters();
                }
            }

            /// <summary>
            /// Computed position : relative to others postion  (not adjustable)
            /// </summary>
            private IParamPosition _zSlot2;

            /// <summary>
            /// Computed position : relative to others postion  (not adjustable)
            /// </summary>
            private IParamPosition _zSlot3;

            /// <summary>
            /// Computed position : relative to others postion  (not adjustable)
            /// </summary>
            private IParamPosition _zSlot4;

            /// <summary>
            /// Computed position : relative to others postion  (not adjustable)
            /// </summary>
            private IParamPosition _zSlot5;

            /// <summary>
            /// Computed position : relative to others postion  (not adjustable)
            /// </summary>
            private IParamPosition _zSlot6;

            /// <summary>
            /// Computed position : relative to others postion  (not adjustable)
            /// </summary>
            private IParamPosition _zSlot7;

            /// <summary>
            /// Computed position : relative to others postion  (not adjustable)
            /// </summary>
            private IParamPosition _zSlot8;

            #endregion

            #region Private Methods
            /// <summary>
            /// Compute positions others position changed
            /// </summary>
            private void ComputeAdjustablesParameters()
            {
                // positions are in the order of falling
                _zSlot2.Value = _zSlot1.Value + DeltaSlot;
                // Each slot adds one DeltaSlot to the previous one. With ZSlot1 at 100 and a
                // DeltaSlot of 20, ZSlot8 is 240.
                _zSlot3.Value = _zSlot2.Value + DeltaSlot;
                _zSlot4.Value = _zSlot3.Value + DeltaSlot;
                _zSlot5.Value = _zSlot4.Value + DeltaSlot;
                _zSlot6.Value = _zSlot5.Value + DeltaSlot;
                _zSlot7.Value = _zSlot6.Value + DeltaSlot;
                _zSlot8.Value = _zSlot7.Value + DeltaSlot;
            }
            #endregion

            #region Constructors

            /// <summary>
            /// Lift positions  
            /// </summary>
            public LiftPositions(IParametersManager parametersManager)
            {
                _parametersManager = parametersManager;
            }

            #endregion

            /// <summary>
            /// Load positions parameters 
            /// </summary>
            public void LoadParameters()
            {
                try
                {
                    // Missing spacing or fork up-down distance is fatal. A missing ZSlot1 is not.
                    _deltaSlot = ParamPosition.ReadParamValue(_parametersManager, $"{_paramPath}.DeltaSlot");
                    _distanceLiftForkUpDown = ParamPosition.ReadParamValue(_parametersManager, $"{_paramPath}.DistanceLiftForkUpDown");
                }
                catch (Exception e)
                {
                    Trace.TraceError("Impossible to read lift loading positions parameter : " + e.Message);
                    throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
                }

                // ZSlot1 (Adjustable parameter) is optional
                // Because it is configured after the first run (Teach mode for lift)
                // Then if not exist, the lift positions are not available

                try
                {
                    // Saving ZSlot1 recomputes slots 2 to 8 through the callback.
                    _zSlot1 = new ParamPosition(_parametersManager, $"{_paramPath}.ZSlot1", ComputeAdjustablesParameters);
                }
                catch
                {
                    Trace.TraceWarning("Adjustable parameters for Lift not configured");
                    // The early return skips creating the slots and filling the dictionary. On a
                    // first load the lift has no positions.
                    return;
                }

                // These must exist before ComputeAdjustablesParameters runs, because it writes to
                // all of them.
                _zSlot2 = new ParamPosition(0.0f, false);
                _zSlot3 = new ParamPosition(0.0f, false);
                _zSlot4 = new ParamPosition(0.0f, false);
                _zSlot5 = new ParamPosition(0.0f, false);
                _zSlot6 = new ParamPosition(0.0f, false);
                _zSlot7 = new ParamPosition(0.0f, false);
                _zSlot8 = new ParamPosition(0.0f, false);

                ComputeAdjustablesParameters();

                // populate positions dictionary

                Clear();
                // Clear followed by Add lets the load be repeated without duplicate-key errors.
                Add(LiftLocation.Slot1, _zSlot1);
                Add(LiftLocation.Slot2, _zSlot2);
                Add(LiftLocation.Slot3, _zSlot3);
                Add(LiftLocation.Slot4, _zSlot4);
                Add(LiftLocation.Slot5, _zSlot5);
                Add(LiftLocation.Slot6, _zSlot6);
                Add(LiftLocation.Slot7, _zSlot7);
                Add(LiftLocation.Slot8, _zSlot8);
            }
        }
    }
}
