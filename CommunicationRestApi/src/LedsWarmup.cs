/*
 * Reports whether LED warm-up is in progress or done; InProgress is the default value.
 */
using CommonData.Data;
using System.Text.Json.Serialization;

namespace CommunicationRestApi
{
    public enum WarmupStatus
    {
        InProgress,
        Done
    }

    public class LedsWarmup
    {
        public WarmupStatus warmup_status { get; set; }
    }

}
