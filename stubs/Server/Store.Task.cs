// Stand-in for the company's Titan server: its tasks (úlohy) and constants.
using System.Collections.Generic;
using Api;

namespace Titan.Server
{
    // A task with what only the server knows about it: whose it is, whether it is realized and the note it got.
    public class TaskRow
    {
        public Class.Task Task { get; set; } = new Class.Task();
        public int IdUser { get; set; }
        public bool Realized { get; set; }
        public string Note { get; set; }
    }

    public partial class Store
    {
        public List<TaskRow> Tasks { get; set; } = new List<TaskRow>();
        // Settings by number (151, 152: labels of the work performance's values 1/2; 170: task realisation needs attachments).
        public List<Class.Constant> Constants { get; set; } = new List<Class.Constant>();
    }
}
