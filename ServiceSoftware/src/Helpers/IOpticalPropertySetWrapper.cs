/*
 * Declares a notifying set of camera settings: exposure and gain, each with min and max fields, an
 * LED list with a selected entry, and methods to load a CameraParametersPoco and refresh the LED
 * selection.
 */
using ServiceSoftware.Views.Optical;
using System.Collections.Generic;
using System.ComponentModel;

namespace ServiceSoftware.Helpers
{
	public interface IOpticalPropertySetWrapper
	{
		event PropertyChangedEventHandler PropertyChanged;

		double Exposure { get; set; }
		double ExposureMin { get; set; }
		double ExposureMax { get; set; }

		int Gain { get; set; }
		int GainMin { get; set; }
		int GainMax { get; set; }

		ILedElement SelectedLed { get; set; }

		bool IsSelectedLedEnabled { get; set; }

		List<ILedElement> LedsList { get; set; }

		bool IsWhiteLedSwitchOn { get; set; }

		void LoadParameterSet(CommunicationPocos.CameraParametersPoco paramSet);
		void UpdateSelectedLedPosition(CommonDataEnumTypes.FlashLedsID ledID);
		void UpdateLedsList();
		void EnableSelectedLed();
	}
}
