namespace GalvoTro.Injection.Exceptions;

/// <summary>
/// Thrown when the container cannot build a requested type: missing registration, no usable
/// constructor, or a circular dependency.
/// </summary>
public class InjectionException : Exception
{
    public InjectionException(string message) : base(message)
    {
    }
}
