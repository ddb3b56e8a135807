/*
 * Checks how the scene reads its input files. The shipped files must load with the expected
 * config, tasks and stats path, and each broken file must be refused with its message. Every case
 * writes a fresh copy of the shipped assets through Sim.Assets with one file changed, and then
 * starts the scene on that copy. For warehouse.json the change is one JSON object merged into the
 * shipped config.
 */
using System.Linq;
using Common.Scripts;
using Xunit;

namespace Tests
{
    public class InputTests
    {
        [Fact]
        public void InputFilesLoadConfigTasksAndStatsPath()
        {
            // Missing ReleaseTime and Priority are filled with 0 and 1.
            var assets = Sim.Assets("tasks.json", """
                [{"PickUp": {"Row": 1, "Column": 1}, "Delivery": {"Row": 3, "Column": 1}},
                 {"PickUp": {"Row": 3, "Column": 4}, "Delivery": {"Row": 1, "Column": 4}, "Priority": 3}]
                """);
            // Only the scene's constructor runs here; no frame is played and no trainer is set.
            var manager = Sim.Play("OfflineCentralized", assets: assets).Manager;

            // The stats path is the assets folder joined with the stats file name, which is
            // stats.json in the shipped InputOutput.txt.
            Assert.Equal(assets + "/stats.json", manager.statsPath);
            Assert.Equal(500, manager.parameters.TimeRobotPerTile);
            Assert.Equal(new Node(new Position(2, 4), 0), manager.parameters.InitialNodes[1]);
            // Tasks get ids 0 and 1 in file order. The first takes both defaults and the second
            // keeps its priority 3.
            Assert.Equal(new[] {(0, 0, 1), (1, 0, 3)}, manager.currentTasks.Keys.Select(t => (t.TaskId, t.ReleaseTime, t.Priority)));
            Assert.Equal(new Position(3, 1), manager.allTasks[0].Delivery);
            // In the offline setting no task is left waiting: both already sit in currentTasks.
            Assert.Empty(manager.remainingTasks);
        }

        /// <summary>
        /// A valid task between endpoints (1,1) and (3,1), repeated below to build task lists of
        /// the wrong length.
        /// </summary>
        private const string Task1 = """{"PickUp": {"Row": 1, "Column": 1}, "Delivery": {"Row": 3, "Column": 1}}""";

        /// <summary>
        /// Each row gives the mode, the file to replace, its content and a part of the expected
        /// message. A warehouse.json object is merged into the shipped config, so a row only lists
        /// the key it breaks; "null" and all other content replace the file whole. The task-count
        /// rows show the rule: the online setting needs at least the configured 2 tasks, the
        /// offline setting exactly 2.
        /// </summary>
        [Theory]
        // ReadInput
        [InlineData("OfflineCentralized", "InputOutput.txt", "", "Could not deserialize InputOutput file")]
        [InlineData("OfflineCentralized", "InputOutput.txt", """{"TasksFile": "tasks.json", "StatsFile": "s.json"}""", "ConfigFile")]
        [InlineData("OfflineCentralized", "InputOutput.txt", """{"ConfigFile": "warehouse.json", "TasksFile": "tasks.json"}""", "StatsFile")]
        [InlineData("OfflineDecentralized", "warehouse.json", """{"RandomTasks": true}""", "In offline setting random tasks should be set to false")]
        [InlineData("OnlineCentralized", "tasks.json", "[" + Task1 + "]", "given predefined set of tasks should contain at least: 2 Tasks")]
        [InlineData("OfflineCentralized", "tasks.json", "[" + Task1 + "," + Task1 + "," + Task1 + "]", "given predefined set of tasks should contain 2 Tasks")]
        // ReadConfig
        [InlineData("OfflineCentralized", "warehouse.json", "null", "Could not deserialize warehouse config at")]
        [InlineData("OfflineCentralized", "warehouse.json", """{"Matrix": []}""", "Matrix has length 0")]
        [InlineData("OfflineCentralized", "warehouse.json", """{"Matrix": [[2, 3], [2]]}""", "Matrix has incorrect shape")]
        [InlineData("OfflineCentralized", "warehouse.json", """{"Matrix": [[1, 1], [1, 7]]}""", "Matrix contains unaccepted value at position (1,1)")]
        [InlineData("OfflineCentralized", "warehouse.json", """{"Rotation": 60}""", "Invalid rotation in config file")]
        [InlineData("OfflineCentralized", "warehouse.json", """{"NumberOfRobots": 3}""", "Invalid number of robots in config file")]
        [InlineData("OfflineCentralized", "warehouse.json", """{"InitialNodes": [{"GridPosition": {"Row": 2, "Column": 1}, "Degrees": 0}, {"GridPosition": {"Row": 1, "Column": 2}, "Degrees": 0}]}""",
            "Invalid initial node in config file: (1,2) 0")]
        [InlineData("OfflineCentralized", "warehouse.json", """{"InitialNodes": [{"GridPosition": {"Row": 2, "Column": 1}, "Degrees": 45}, {"GridPosition": {"Row": 2, "Column": 4}, "Degrees": 0}]}""",
            "Invalid initial node in config file: (2,1) 45")]
        [InlineData("OnlineDecentralized", "warehouse.json", """{"NumberOfTasks": 3}""", "Invalid number of tasks, not enough endpoints")]
        [InlineData("OnlineCentralized", "warehouse.json", """{"Matrix": [[2, 2]], "InitialNodes": [{"GridPosition": {"Row": 0, "Column": 0}, "Degrees": 0}, {"GridPosition": {"Row": 0, "Column": 1}, "Degrees": 0}]}""",
            "There are no endpoints")]
        [InlineData("OfflineCentralized", "warehouse.json", """{"PriorityImportance": 1.5}""", "Invalid PriorityImportance, must be between 0 and 1.")]
        // ReadTasks
        [InlineData("OfflineCentralized", "tasks.json", """[{"PickUp": {"Row": 1, "Column": 2}, "Delivery": {"Row": 3, "Column": 1}}]""", "Invalid task pickup (1,2)")]
        [InlineData("OfflineCentralized", "tasks.json", """[{"PickUp": {"Row": 1, "Column": 1}, "Delivery": {"Row": 2, "Column": 1}}]""", "Invalid task deliver (2,1)")]
        [InlineData("OnlineCentralized", "tasks.json", """[{"PickUp": {"Row": 1, "Column": 1}, "Delivery": {"Row": 3, "Column": 1}, "ReleaseTime": 4}]""",
            "Releasetime task cannot be equal to zero (1,1) (3,1)")]
        [InlineData("OfflineCentralized", "tasks.json", """[{"PickUp": {"Row": 1, "Column": 1}, "Delivery": {"Row": 3, "Column": 1}, "Priority": 4}]""",
            "Invalid priority for task(1,1) (3,1) 4")]
        public void InvalidInputIsRejectedWithItsMessage(string mode, string file, string content, string message)
        {
            // Record.Exception gives null when nothing is thrown. Contains then fails on the null
            // message, so input that is accepted fails the case.
            var error = Record.Exception(() => Sim.Play(mode, assets: Sim.Assets(file, content)));

            Assert.Contains(message, error?.Message);
        }
    }
}
