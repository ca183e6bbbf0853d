/*
 * Internal enum of eight robotic parameter names, visible only inside this assembly.
 */
namespace DalFacade.Library
{
	enum RoboticParameterName
	{
		InstrumentMode,
		ChipInPinch,
		ChipInPinchReturnLocation,
		LastThermocyclerLaunched,
		FBF007,
		ZOffsetDropHeldChip,
		DisabledThermocycle,
		LMNotInFaultAtShutdown
	}

}
