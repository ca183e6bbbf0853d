/*
 * Request body that ties a chip to a job: a required job id, optional program names for each step
 * and chamber list, and a priority.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using CommonDataEnumTypes;

namespace CommunicationRestApi
{
    public class Programs
    {
        public string partition { get; set; }
        public string amplification { get; set; }
        public string release { get; set; }
        public string scan { get; set; }
        public List<string> chambers { get; set; }
    }

    public class AssociateChipData
    {
        /// <summary>
        /// Enforced through data annotations, so a request without a job id fails model validation.
        /// </summary>
        [Required]
        public string Job_id { get; set; }
        public Programs programs { get; set; }
        public JobPriority Priority { get; set; }
    }
}
