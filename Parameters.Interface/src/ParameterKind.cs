/*
 * Classifies parameters as constant or adjustable; Constant, being 0, is the default.
 */
namespace Parameters.Interface;

public enum ParameterKind
{
    Constant = 0,
    Adjustable
}
