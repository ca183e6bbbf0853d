/*
 * Represents one position value that is either fixed in memory or backed by a named parameter. The
 * parameter-backed form reads its value and adjustability from the store and keeps an optional
 * callback. SaveParam writes a rounded value, stores it when a manager is present, and then runs
 * the callback so dependent positions can recompute.
 */
using System;

using CommonException;
using CommonException.Data;

using Parameters.Interface;

namespace Robotic
{
    namespace Loading
    {
        /// <summary>
        ///  A instrument mechanical position
        /// </summary>
        public class ParamPosition : IParamPosition
        {
            /// <summary>
            /// The name and manager stay null for positions made with the value-only constructor.
            /// </summary>
            private string ParamName;
            private IParametersManager parametersManager;
            public float Value { get; set; }
            public bool Adjustable { get; }
            public Action UpdateAssociatedParameters { get; }

            /// <summary>
            /// Create a fixed position
            /// </summary>
            /// <param name="value"></param>
            public ParamPosition(float value, bool adjustable)
            {
                // There is no store here, so SaveParam on an adjustable position of this kind
                // changes only the in-memory value.
                Value = value;
                Adjustable = adjustable;
            }

            /// <summary>
            ///  Create a adjustable position (Price parameters)
            /// </summary>
            /// <param name="paramManager"></param>
            /// <param name="paramName"></param>
            /// <param name="updateAssociatedParam"></param>
            public ParamPosition(IParametersManager paramManager, string paramName, Action updateAssociatedParam)
            {
                parametersManager = paramManager;
                ParamName = paramName;
                UpdateAssociatedParameters = updateAssociatedParam;

                // Errors from the manager propagate to the caller; the position classes catch them
                // during loading.
                IParameter parameter = ReadParam(paramManager, paramName);

                Value = parameter.GetValue().GetSingle();
                // Only parameters of kind Adjustable accept SaveParam; all other kinds throw
                // there.
                Adjustable = parameter.Kind == ParameterKind.Adjustable;
            }

            /// <summary>
            /// These static helpers let callers read plain numeric parameters without creating a
            /// position.
            /// </summary>
            public static IParameter ReadParam(IParametersManager paramManager, string paramName) =>
                paramManager.GetParameter(paramName);

            public static float ReadParamValue(IParametersManager paramManager, string paramName) =>
                ReadParam(paramManager, paramName).GetValue().GetSingle();

            public void SaveParam(float value)
            {
                if (Adjustable)
                {
                    // The value is rounded to three decimals before use, so 12.34567 becomes
                    // 12.346. Value is set before the callback runs, so dependents see the new
                    // number.
                    Value = (float)Math.Round(value, 3);  // mm parameter to save
                    // Value-only positions have no manager, so their saves are not persisted.
                    if (parametersManager != null)
                    {
                        IParameter positionParameter = parametersManager.GetParameter(ParamName);
                        positionParameter.Value = Value;
                        positionParameter.IsAdjusted = true;
                        parametersManager.SetParameter(positionParameter);
                        // SetParameter, then Update, sends the adjusted value to the store.
                        parametersManager.Update();
                    }
                    // The callback runs whether or not the value was persisted.
                    UpdateAssociatedParameters?.Invoke();
                }
                else
                {
                    // This is raised for positions whose parameter kind, or constructor flag, is
                    // not adjustable.
                    throw new ManagedException($"Parameter {ParamName} is not adjustable !");
                }
            }
        }
    }
}
