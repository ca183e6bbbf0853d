using System.ComponentModel;
using System.Reflection;

namespace CommonData.Data
{
    /// <summary>
    /// Manufacturing checks. The description is the parameter group each check reads and stores
    /// its status under ("Manufacturing.&lt;description&gt;.&lt;mode&gt;[.TCx].Status").
    /// </summary>
    public enum ManufacturingFunction
    {
        [Description("TankPressure")]
        CheckTankPressurization,
        [Description("Pressurization")]
        CheckThermocyclerPressurization,
        [Description("PressureHolding")]
        CheckThermocyclerPressureHolding,
        [Description("Ramp")]
        CheckFullPressureUpAndDownTC1,
        [Description("Ramp")]
        CheckFullPressureUpAndDownTC2,
        [Description("BimetalSafety")]
        CheckBimetalSafety,
        [Description("TemperatureCompensationControl")]
        CheckTemperatureCompensation
    }

    public static class EnumDescriptionExtensions
    {
        /// <summary>
        /// Text of the member's [Description]; a member without one (or a value that is no
        /// declared member) gives its name.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }
    }
}
