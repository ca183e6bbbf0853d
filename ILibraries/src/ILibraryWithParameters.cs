namespace ILibraries;

/// <summary>
/// Marks the settings object a library is loaded with.
/// </summary>
public interface ILibraryWithParameters
{
}
