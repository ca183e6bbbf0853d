/*
 * Builds a two-entry map from basket location to position for the basket axis. LoadParameters
 * reads the Z1 waiting position from the parameter store under the basket path. It then creates Z0
 * as a non-adjustable position, copies the axis home-search initial position into it, and rebuilds
 * the dictionary. A failure while reading Z1 is traced and rethrown as a ManagedException with the
 * loading-parameter error code. The dictionary stays empty until LoadParameters has run.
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
        /// Positions of axis Z1
        /// </summary>
        public class BasketPositions : Dictionary<BasketLocation, IParamPosition>, IBasketPositions
        {
            /// <summary>
            /// Basket Parameter path
            /// </summary>
            private const string _paramPath = "Loading.Basket.Positions";
            /// <summary>
            /// This is a full parameter key, not one under the basket path; its value becomes Z0
            /// instead of being read as a position of its own.
            /// </summary>
            private const string HomeSearchInitialePosition = "Loading.BasketAxis.HomeSearchInitialPosition";

            private IParametersManager _parametersManager;

            /// <summary>
            /// Adjustable position (Is modifiable by user)
            /// </summary>
            private IParamPosition _z1;

            private IParamPosition Z1
            {
                get => _z1;
                set
                {
                    _z1 = value;
                }
            }

            /// <summary>
            /// Homing positions 
            /// </summary>
            private IParamPosition _z0;


            #region Private Methods
            /// <summary>
            /// Compute positions others position changed
            /// </summary>
            private void ComputeAdjustablesParameters()
            {
                // _z0 must already exist, which is why LoadParameters calls this only after
                // creating it. The value is written into the existing object, so the dictionary
                // entry sees it. A failure here is outside the try block in LoadParameters and is
                // not wrapped.
                _z0.Value = _parametersManager.GetParameter(HomeSearchInitialePosition).GetValue().GetSingle();
            }
            #endregion

            #region Constructors
            /// <summary>
            /// Basket positions 
            /// </summary>
            public BasketPositions(IParametersManager parametersManager)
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
                    // The key resolves to "Loading.Basket.Positions.Z1". No callback is passed, so
                    // saving this position does not recompute Z0.
                    _z1 = new ParamPosition(_parametersManager, $"{_paramPath}.Z1", null);
                }
                catch (Exception e)
                {
                    Trace.TraceError("Impossible to read basket loading positions parameter : " + e.Message);
                    throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
                }

                // Z0 starts at 0 and is not adjustable, so SaveParam on it throws; its real value
                // is set by the next call.
                _z0 = new ParamPosition(0, false);

                ComputeAdjustablesParameters();

                // populate positions dictionary

                Clear();
                // The earlier Clear lets LoadParameters run again without Dictionary.Add throwing
                // on a key that is already present.
                Add(BasketLocation.Z0_WorkingArea, _z0);
                Add(BasketLocation.Z1_WaitingPosition, _z1);
            }
        }
    }
}
