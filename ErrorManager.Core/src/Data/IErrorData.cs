/*
 * Data handed to each error behaviour, exposing the error context.
 */
namespace ErrorManager.Core.Data;

public interface IErrorData
{
	IErrorContext Context { get; }
}
