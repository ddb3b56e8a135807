/*
 * Plain holder for the config, task-list and statistics file paths.
 */
namespace Common.Warehouse
{
    public class InputOutput
    {
        public string ConfigFile { get; set; }
        public string TasksFile { get; set; }
        public string StatsFile { get; set; }
    }
}
