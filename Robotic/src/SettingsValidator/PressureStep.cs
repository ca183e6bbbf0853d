/*
 * Plain settings record for one pressure step: a name, setpoint, tolerances, slope, and an
 * optional hold duration and maximum pressure drop.
 */
using System;

namespace Robotic.SettingsValidator
{
    public class PressureStep
    {
        public string Name { get; set; }

        public UInt16 PressureSetpoint { get; set; }

        public float PressureTolerance { get; set; }

        public float SlopeValue { get; set; }

        public float SlopeTolerance { get; set; }

        public int? HoldDuration { get; set; }

        public float? MaxPressureDrop { get; set; }
    }
}
