// Stand-in for the company's Titan server: its orders, jobs (zákazky) and attachments.
using System.Collections.Generic;
using Api;

namespace Titan.Server
{
    // A job with what only the server knows about it: its state (0 Dopyt, 6 Ponúknutá, 1 Aktívna, 2 V realizácii,
    // 3 Ukončená, 5 Hotová, 4 Rezignovaná).
    public class JobRow
    {
        public Class.Job Job { get; set; } = new Class.Job();
        public int State { get; set; }
    }

    public partial class Store
    {
        public List<Class.Order> Orders { get; set; } = new List<Class.Order>();
        public List<JobRow> Jobs { get; set; } = new List<JobRow>();
        public List<Class.Attachment> Attachments { get; set; } = new List<Class.Attachment>();

        public Class.Job FindJob(int id)
        {
            return Jobs.Find(j => j.Job.id == id)?.Job;
        }
    }
}
