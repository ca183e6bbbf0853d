namespace Simulation.Base.Helper;

/// <summary>
/// This class has been made in order to simplify the usage of a method having several overloads (within simulation)
/// </summary>
public enum OverloadDistinction
{
    /// <summary>
    /// The member name itself becomes the key suffix through ManageOverload, so renaming members
    /// breaks existing simulation files.
    /// </summary>
    Overload1,
    Overload2,
    Overload3,
    Overload4,
    Overload5,
}
