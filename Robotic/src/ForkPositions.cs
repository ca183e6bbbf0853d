/*
 * Holds the fork axis positions as a map from fork location to position: three are read from the
 * parameter store and the rest are derived from them. LoadParameters reads part dimensions and
 * distances, then loads Y0, the Y2 preset and Y3 with ComputeAdjustablesParameters as their save
 * callback. It derives the fixed distances, creates the derived positions at zero and computes
 * them. Saving one of the three loaded positions reruns the computation, which changes the derived
 * objects in place, so the dictionary entries follow. Read failures are traced and rethrown as a
 * ManagedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using CommonDataEnumTypes;

using CommonException;
using CommonException.Data;

using Parameters.Interface;

namespace Robotic
{
    namespace Loading
    {
        /// <summary>
        /// Fork positions
        /// </summary>
        public class ForkPositions : Dictionary<ForkLocation, IParamPosition>, IForkPositions
        {
            #region Constants
            /// <summary>
            /// Fork Parameter path
            /// </summary>
            private const string _paramPath = "Loading.Fork.Positions";
            /// <summary>
            /// This full key sits outside the fork path; its parameter is loaded as Y0, the home
            /// position.
            /// </summary>
            private const string HomeSearchInitialePosition = "Loading.ForkAxis.HomeSearchInitialPosition";

            #endregion

            #region Fields

            private IParametersManager _parametersManager;
            #endregion

            #region Private Parameters 
            /// <summary>
            /// These are filled by LoadParameters; until then they are 0. The clamping and unload
            /// distances are computed, not read.
            /// </summary>
            private float _offsetRelease;
            private float _nctClampingSlotWidth;
            private float _forkWidth;
            private float _nctFrontTabWidth;
            private float _nctLength;
            private float _distancePreloadingLift;
            private float _distancePreloadingUser;
            private float _distanceClamping;
            private float _distanceUnloadToLift;
            private float _distanceBarcode;
            private float _distanceRetrieve;

            #endregion

            #region Read-Only Parameters
            public float OffsetRelease => _offsetRelease;
            private float NctClampingSlotWidth => _nctClampingSlotWidth;
            private float ForkWidth => _forkWidth;
            private float NctFrontTabWidth => _nctFrontTabWidth;
            private float NctLength => _nctLength;
            private float DistancePreloadingLift => _distancePreloadingLift;
            private float DistancePreloadingUser => _distancePreloadingUser;
            private float DistanceClamping => _distanceClamping;
            private float DistanceUnloadToLift => _distanceUnloadToLift;
            private float DistanceBarcode => _distanceBarcode;
            private float DistanceRetrieve => _distanceRetrieve;
            #endregion

            #region Non fixed parameters

            /// <summary>
            /// These derived positions are created at 0 with adjustable set to false, so SaveParam
            /// on them throws. Their values come only from ComputeAdjustablesParameters.
            /// </summary>
            private IParamPosition _y0;
            private IParamPosition _y1;
            private IParamPosition _y2;
            private IParamPosition _y4;
            private IParamPosition _y5;
            private IParamPosition _y6;
            private IParamPosition _y7;
            private IParamPosition _y8;
            private IParamPosition _y11;

            /// <summary>
            /// Adjustable position (Is modifiable by user)
            /// </summary>
            private IParamPosition _y2Preset;
            /// <summary>
            /// The setter recomputes the derived positions. LoadParameters assigns the backing
            /// field instead, because the derived objects do not exist yet at that point.
            /// </summary>
            private IParamPosition Y2Preset
            {
                get => _y2Preset;
                set
                {
                    _y2Preset = value;
                    ComputeAdjustablesParameters();
                }
            }
            private IParamPosition _y3;
            private IParamPosition Y3
            {
                get => _y3;
                set
                {
                    _y3 = value;
                    ComputeAdjustablesParameters();
                }
            }
            #endregion

            #region Private Methods
            /// <summary>
            /// Compute positions that are no adjustable
            /// </summary>
            private void ComputeConstantesParameters()
            {
                // The clamping distance is half of the slot width not taken by the fork. Example:
                // slot 10 and fork 6 give (10 - 6) / 2 = 2.
                _distanceClamping = (NctClampingSlotWidth - ForkWidth) / 2.0f;
                // With fork 6 and front tab 5 this gives 11.
                _distanceUnloadToLift = ForkWidth + NctFrontTabWidth;

            }
            /// <summary>
            /// Compute positions others position changed
            /// </summary>
            private void ComputeAdjustablesParameters()
            {

                // This method reads _y0, Y2Preset, Y3 and the distances, and writes only into the
                // derived objects, which must already exist. Example: preset 100 and lift distance
                // 15 give Y1 = 85.
                _y1.Value = Y2Preset.Value - DistancePreloadingLift;
                _y2.Value = Y2Preset.Value - DistancePreloadingUser;
                // This uses the computed clamping distance, so ComputeConstantesParameters must
                // run first. Example: Y3 40 and clamping 2 give Y4 = 42.
                _y4.Value = Y3.Value + DistanceClamping;
                _y5.Value = _y0.Value + OffsetRelease;
                _y7.Value = Y2Preset.Value - DistanceBarcode;
                _y8.Value = Y2Preset.Value - DistanceRetrieve;
                // With slot 10 and fork 6, Y6 = 40 + 4 = 44, which is twice the clamping distance
                // past Y3.
                _y6.Value = Y3.Value + NctClampingSlotWidth - ForkWidth;
                // This must follow the Y8 line because it reads the new Y8. Example: preset 100
                // and retrieve 20 give Y8 = 80; length 50, tab 5 and slot 10 subtract 35, so Y11 =
                // 45.
                _y11.Value = _y8.Value - (NctLength - NctFrontTabWidth - NctClampingSlotWidth);
            }
            #endregion

            #region Constructors
            /// <summary>
            /// Fork positions 
            /// </summary>
            public ForkPositions(IParametersManager parametersManager)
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
                    // The keys are built as "Loading.Fork.Positions.<name>". Any missing parameter
                    // jumps to the catch, leaving later fields unread.
                    _nctClampingSlotWidth = ParamPosition.ReadParamValue(_parametersManager, $"{_paramPath}.NCT_Clamping_Slot_Width");
                    _forkWidth = ParamPosition.ReadParamValue(_parametersManager, $"{_paramPath}.Fork_Width");
                    _nctFrontTabWidth = ParamPosition.ReadParamValue(_parametersManager, $"{_paramPath}.NCT_Front_Tab_Width");
                    _nctLength = ParamPosition.ReadParamValue(_parametersManager, $"{_paramPath}.NCT_Length");

                    _distancePreloadingLift = ParamPosition.ReadParamValue(_parametersManager, $"{_paramPath}.Distance_Preloading_Lift");
                    _distancePreloadingUser = ParamPosition.ReadParamValue(_parametersManager, $"{_paramPath}.Distance_Preloading_User");
                    _distanceRetrieve = ParamPosition.ReadParamValue(_parametersManager, $"{_paramPath}.Distance_Retrieve");
                    _distanceBarcode = ParamPosition.ReadParamValue(_parametersManager, $"{_paramPath}.Distance_Barcode");

                    // OffsetRelease is the only read value exposed publicly; Y5 is Y0 plus it.
                    _offsetRelease = ParamPosition.ReadParamValue(_parametersManager, $"{_paramPath}.Offset_Release");

                    // The backing fields are set directly, so no recompute happens here. The
                    // callback fires later from SaveParam on these objects.
                    _y0 = new ParamPosition(_parametersManager, HomeSearchInitialePosition, ComputeAdjustablesParameters);
                    _y2Preset = new ParamPosition(_parametersManager, $"{_paramPath}.Y2_Preset", ComputeAdjustablesParameters);
                    _y3 = new ParamPosition(_parametersManager, $"{_paramPath}.Y3", ComputeAdjustablesParameters);
                }
                catch (Exception e)
                {
                    Trace.TraceError("Impossible to read fork loading positions parameter : " + e.Message);
                    throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
                }

                // The clamping distance must be known before the first compute uses it for Y4.
                ComputeConstantesParameters();

                // The derived objects must exist before ComputeAdjustablesParameters writes into
                // them, or the next call would dereference null.
                _y1 = new ParamPosition(0.0f, false);
                _y2 = new ParamPosition(0.0f, false);
                _y4 = new ParamPosition(0.0f, false);
                _y5 = new ParamPosition(0.0f, false);
                _y6 = new ParamPosition(0.0f, false);
                _y7 = new ParamPosition(0.0f, false);
                _y8 = new ParamPosition(0.0f, false);
                _y11 = new ParamPosition(0.0f, false);

                // This is the first computation, giving the derived entries their real values
                // before they are published.
                ComputeAdjustablesParameters();

                // populate positions dictionary

                Clear();
                // Clear above lets a repeated load reuse the dictionary without duplicate-key
                // errors. Y2_Preset and Y2_GrabNctInsideInsertArea are separate entries holding
                // different objects.
                Add(ForkLocation.Y0_Home, _y0);
                Add(ForkLocation.Y1_BeforeGrabNctInsideInsertArea, _y1);
                Add(ForkLocation.Y2_Preset, Y2Preset);
                Add(ForkLocation.Y2_GrabNctInsideInsertArea, _y2);
                Add(ForkLocation.Y3_PullNctFromInsertAreaToLift, Y3);
                Add(ForkLocation.Y4_GrabNctInsideLift, _y4);
                Add(ForkLocation.Y5_PullNctToBasket, _y5);
                Add(ForkLocation.Y6_UnloadClampedNctToLift, _y6);
                Add(ForkLocation.Y7_BarCodePosition, _y7);
                Add(ForkLocation.Y8_RetreiveNctPosition, _y8);
                Add(ForkLocation.Y11_EjectSecondNCT, _y11);
            }
        }
    }
}
