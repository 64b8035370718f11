namespace XamlSamples.TaskScheduler
{
    /// <summary>
    /// Stands for the Windows Task Scheduler's list of tasks on one computer.
    /// </summary>
    public class TaskList
    {
        /// <summary>
        /// The computer whose tasks are listed; null for this one.
        /// </summary>
        public string TargetComputer { get; set; }
    }
}
