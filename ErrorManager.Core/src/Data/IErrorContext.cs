/*
 * Describes where an error happened: a context reference and a manufacturing order.
 */
using CommonData.Interfaces;
using CommonException.Data;

namespace ErrorManager.Core.Data;

public interface IErrorContext
{
	ContextReference ContextReference { get; }
	IManufacturingOrder ManufacturingOrder { get; }
}
