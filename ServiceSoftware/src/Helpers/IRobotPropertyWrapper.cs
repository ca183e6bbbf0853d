/*
 * Declares move and process flags, plus methods that move a chip tile to the camera and back and
 * force a flash LED.
 */
using CommonDataEnumTypes;
using System.ComponentModel;

namespace ServiceSoftware.Helpers
{
	public interface IRobotPropertyWrapper
	{
		event PropertyChangedEventHandler RobotPropertyChanged;

		bool AbsoluteMoveInProgress { get; set; }
		bool RelativeMoveInProgress { get; set; }
        bool ProcessInProgress { get; set; }

		(RubyChamber chamber, RubyTileImage image)?  TileOnCamera { get; set; }
		RoboticLocation? ChipWALocation { get; set; }

		void MoveChipTileToCamera(RoboticLocation locationWT, RubyChamber chamber, RubyTileImage image);
		void MoveChipBackToWA();
		void ForceSelectedLed(FlashLedsID flashLed);
	}
}
