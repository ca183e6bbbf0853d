/*
 * Single entry point that accepts a new working request.
 */
using CommonData.Interfaces;

namespace Supervision.Management.Managers
{
    public interface IManufacturingOrderGenerator
    {
        void AddNewWorkingRequest(IWorkingRequest workingRequest);
    }
}
