/*
 * Wraps one TaskList and forwards TargetComputer to it, so the scheduler keeps no target of its
 * own.
 */
namespace XamlSamples.TaskScheduler
{
    public class Scheduler
    {
        readonly TaskList tasks = null;

        public Scheduler()
        {
            tasks = new TaskList();
        }

        public Scheduler(string computer)
        {
            tasks = new TaskList();
            // Must follow creating the list, because the setter writes straight through to tasks.
            TargetComputer = computer;
        }

        public string TargetComputer
        {
            get { return tasks.TargetComputer; }
            set { tasks.TargetComputer = value; }
        }

        public TaskList Tasks
        {
            get { return tasks; }
        }
    }
}
