/*
 * Immutable holder of a job identifier, set once by the constructor.
 */
namespace DalFacade.Library.Interfaces.SupervisionPoco
{
    public class JobDal : IJobDal
    {
        public JobDal(string jobId)
        {
            JobId = jobId;
        }
        
        public string JobId { get; }
    }
}
