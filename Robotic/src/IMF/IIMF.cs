using System;
using CommonData.Data;
using CommonDataEnumTypes;
using CommonException;
using Robotic.BoardCommunication;

namespace Robotic.IMF
{
    /// <summary>
    /// Provide access to the different Instrument Frame behaviors.
    /// </summary>
    public interface IIMF
    {
        // Element used to command the different LEDs.
        IBoardDriver IMFBoardDriver { get; set; }


        /// <summary>
        /// Raised when one or more light frame features are in fault.
        /// </summary>
        event Action<IManagedException> NotifyFeaturesInFault;


        /// <summary>
        /// True when the light frame module is simulated.
        /// </summary>
        bool IMFModule_Simulation();
 

        /// <summary>
        /// Change the color of any IMF area by using a color composed in RGB
        /// </summary>
        void SetColor(ImfArea areaID, byte red, byte green, byte blue);

        /// <summary>
        /// Generate color blink between first and second color
        /// </summary>
        void SetBlink(ImfArea areaID,
            byte red1, byte green1, byte blue1,
            byte red2, byte green2, byte blue2,
            ushort delay1, ushort delay2);

        /// <summary>
        /// Change the color of IMF areas based on current instrument state and error if any
        /// </summary>
        void SetAreasStates(ImfEvent imfEvent);

        /// <summary>
        /// Set specific area color to off
        /// </summary>
        void TurnOffArea(ImfArea areaID);

        /// <summary>
        /// Put instrument to IMF off state
        /// </summary>
        void TurnOffIMF();


        /// <summary>
        /// Load all parameters.
        /// </summary>
        void LoadParameters(bool setUpMcp2200 = true);

        /// <summary>
        /// Licence information used by the light frame.
        /// </summary>
        LicenseInfo LicenseInfos { get; set; }
    }
}
