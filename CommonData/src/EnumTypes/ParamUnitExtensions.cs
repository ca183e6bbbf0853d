/*
 * Maps each Unit value to the short suffix shown next to a parameter value, through one extension
 * method over a private lookup table.
 */
using System.Collections.Generic;

namespace CommonData.EnumTypes
{
    public static class ParamUnitExtensions
    {
        /// <summary>
        /// Some units share a suffix. Length and Position both give "mm", MicroStep and
        /// PositionMicroStep both give "µstep", and None, Bool and Color each give a single space.
        /// </summary>
        private static readonly Dictionary<Unit, string> _representationUnits = new()
        {
            { Unit.None, " "},

            { Unit.Temperature, "°C"},

            { Unit.Time, "ms" },

            { Unit.Current, "mA" },

            { Unit.Length, "mm" },

            { Unit.Velocity, "mm/s" },

            { Unit.Acceleration, "mm/s²" },

            { Unit.Angle, "deg" },

            { Unit.AngularVelocity, "deg/s" },

            { Unit.AngularAcceleration, "deg/s²" },

            { Unit.Volume, "µl" },

            { Unit.FlowRate, "µl/s" },

            { Unit.FlowRateAcceleration, "µl/s²" },

            { Unit.EncoderStep, "step" },

            { Unit.EncoderStepVelocity, "step/s" },

            { Unit.EncoderStepAcceleration, "step/s²" },

            { Unit.SlopeRate, "mbar/s" },

            { Unit.Millibar, "mbar" },

            { Unit.Position, "mm" },

            { Unit.MicroStep, "µstep" },

            { Unit.PositionMicroStep, "µstep" },

            { Unit.Bool, " " },

            { Unit.Voltage, "mV" },

            { Unit.Nanometer, "nm" },

            { Unit.MilliWatt, "mW"},
            
            { Unit.Color, " " }
        };

        /// <summary>
        /// Indexes the table directly, so a Unit value with no entry throws KeyNotFoundException
        /// instead of returning a fallback.
        /// </summary>
        public static string ToRepresentation(this Unit unit)
        {
            return _representationUnits[unit];
        }
    }
}
