namespace ErrorManager.Core.Registering.Enums;

/// <summary>
/// Stop is the default value 0, chosen whenever no other option is given.
/// </summary>
public enum ContinuationOption
{
	/// <summary>
	/// Terminates execution of error
	/// </summary>
	StopExecutionAfterError = 0,
	/// <summary>
	/// Lets execution of error finish
	/// </summary>
	ContinueExecutionAfterError = 1
}
