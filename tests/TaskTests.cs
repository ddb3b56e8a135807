/*
 * xUnit tests that drive the warehouse simulation through the Sim helpers. Each test starts a run
 * in one of four modes (offline or online, centralized or decentralized), optionally with a JSON
 * script of rounds and replacement asset files. It then advances rounds or frames and inspects the
 * manager's task pool, the robot and endpoint colours and crosses, the console output and the
 * statistics JSON. Statistics and the task pool are also called directly to check their arithmetic
 * and error messages.
 */
using System;
using System.IO;
using System.Linq;
using Common.Robot;
using Common.Scripts;
using Common.Warehouse;
using DefaultNamespace;
using Example;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TaskTests
    {
        [Theory]
        [InlineData("OfflineCentralized")]
        [InlineData("OfflineDecentralized")]
        [InlineData("OnlineCentralized")]
        [InlineData("OnlineDecentralized")]
        public void PickUpShowsTheCrossAndDeliveryFreesTheTaskAddingOneOnline(string mode)
        {
            var online = mode.StartsWith("Online");
            // In online modes the replacement splices an extra task into the shipped list, with
            // pick-up (3,1), delivery (1,1) and priority 2. Offline modes replace "]" with itself,
            // which leaves the file unchanged.
            var assets = Sim.Assets("tasks.json", Sim.Shipped("tasks.json").Replace("]",
                online ? """, {"PickUp": {"Row": 3, "Column": 1}, "Delivery": {"Row": 1, "Column": 1}, "Priority": 2}]""" : "]"));
            // Each Move entry holds robot id, row, column, an unused slot here, a pick-up flag and
            // a deliver flag. Robot 0 picks up at (1,1) in the second round and delivers at (3,1)
            // in the third.
            var manager = Sim.Play(mode, """
                [{"Assign": [[0, 0]], "Move": [[0, 1, 1, 0, 0, 0]]}, {"Move": [[0, 1, 1, 0, 1, 0]]}, {"Move": [[0, 3, 1, 0, 0, 1]]}]
                """, assets).Manager;
            var robot = manager.robotGameObjects.Values.First();
            var body = robot.transform.Find("Agent").Find("AgentCube_Blue");
            var task = manager.allTasks[0];
            var color = manager.currentTasks[task];

            // After two rounds the pick-up has happened, so the robot body should show both
            // crosses.
            Sim.Rounds(2);

            Assert.True(body.Find("x1").gameObject.activeSelf && body.Find("x2").gameObject.activeSelf);
            // The crosses take the negative of the task colour, so they stay visible on a body
            // painted in that colour.
            Assert.Equal(UtilityMethods.GetNegativeColor(color), body.Find("x1").GetComponent<Renderer>().material.color);

            Sim.Rounds(3);
            // The extra frame lets the delivery's effects on the robot and endpoints be applied
            // before they are checked.
            Sim.Frames(1);

            Assert.Null(robot.GetComponent<IRobot>().assignedTask);
            Assert.Equal(WarehouseScene.IdleColor, body.GetComponent<Renderer>().material.color);
            Assert.False(body.Find("x1").gameObject.activeSelf);
            Assert.False(manager.currentTasks.ContainsKey(task));
            var pickUp = manager.endPoints[new Position(3, 1)];
            var delivery = manager.endPoints[new Position(1, 1)];
            // Delivery frees task 0. In online runs it also releases the spliced task, which gets
            // index 2 in allTasks and reuses the freed colour.
            if (online)
            {
                var added = manager.allTasks[2];
                Assert.Equal(color, manager.currentTasks[added]);
                Assert.Equal(color, pickUp.GetComponent<Renderer>().material.color);
                Assert.True(delivery.transform.Find("x1").gameObject.activeSelf);
                Assert.Contains("""task channel: {"newTask":{"PickUp":{"Row":3,"Column":1},"Delivery":{"Row":1,"Column":1},"ReleaseTime":0,"Priority":2,"TaskId":2}}""",
                    Sim.Output.ToString());
            }
            else
            {
                // Offline only the other shipped task remains, and the freed colour goes back to
                // the unassigned pool.
                Assert.Single(manager.currentTasks);
                Assert.Contains(color, manager.notAssignedColors);
                Assert.Equal(Constants.COLOR_ENDPOINT, pickUp.GetComponent<Renderer>().material.color);
                Assert.False(pickUp.transform.Find("x1").gameObject.activeSelf);
                Assert.DoesNotContain("task channel", Sim.Output.ToString());
            }
        }

        [Theory]
        [InlineData("OfflineCentralized", 1, 0, "is at position (2,1) which is different from pick up location (1,1)")]
        [InlineData("OnlineDecentralized", 0, 1, "is at position: (2,1) which is different from deliver location (3,1)")]
        public void PickUpAndDeliveryAwayFromTheirCellThrow(string mode, int pickUp, int deliver, string message)
        {
            // The robot stands at (2,1) when the flagged action fires, so the check compares (2,1)
            // with task 0's pick-up (1,1) or delivery (3,1). The two expected messages are worded
            // differently.
            Sim.Play(mode, $$"""[{"Assign": [[0, 0]]}, {"Move": [[0, 2, 1, 0, {{pickUp}}, {{deliver}}]]}]""");

            var error = Assert.Throws<Exception>(() => Sim.Rounds(2));

            Assert.Contains(message, error.Message);
        }

        [Fact]
        public void LastDeliveryStopsTheRunAndWritesTheStatistics()
        {
            var manager = Sim.Play("OnlineCentralized", Sim.Shipped("sample-script.json")).Manager;
            Sim.Rounds(5);
            // Five rounds finish the script, but the run is not marked done until one more
            // interval of frames has passed.
            Assert.False(manager.simulationDone);

            Sim.Frames(Sim.Interval);

            Assert.True(manager.simulationDone);
            var stats = JObject.Parse(File.ReadAllText(manager.statsPath));
            Assert.Equal(2, (int) stats["NumberOfRobots"]);
            Assert.Equal(5, (int) stats["Makespan"]);
            Assert.Equal(12, (int) stats["TotalWaitingTime"]);
            // Task 1 becomes available at step 0, is picked up at step 2 and is delivered at step
            // 5.
            Assert.Equal(new[] {0, 2, 5}, new[] {"Available", "PickedUp", "Delivered"}.Select(step => (int) stats["TaskTimeSteps"]!["1"]![step]));
            Assert.Equal(3, (int) stats["TaskPriorities"]!["1"]);
            Sim.Frames(2 * Sim.Interval);
            // Two further intervals of frames add no rounds, so the count stays at 5 once the run
            // is done.
            Assert.Equal(5, Sim.Trainer.RoundsPlayed);
        }

        [Fact]
        public void StatisticsCountWaitingFromReleaseToDeliveryInclusive()
        {
            var manager = Sim.Play("OfflineCentralized").Manager;
            var stats = new Statistics(manager);
            Task Make(int id) => new(new Position(1, 1), new Position(3, 1), 0, 1) {TaskId = id};
            stats.TaskAvailable(Make(0), 0);
            stats.TaskAvailable(Make(1), 3);
            stats.TaskPickedUp(Make(1), 5);
            stats.TaskDelivered(Make(0), 4);
            stats.TaskDelivered(Make(1), 10);

            var file = Path.GetTempFileName();
            stats.SaveStatistics(file);
            var saved = JObject.Parse(File.ReadAllText(file));

            // Makespan is the latest delivery step, 10. Waiting counts both ends: task 0 waits 4 -
            // 0 + 1 = 5 and task 1 waits 10 - 3 + 1 = 8. That gives a maximum of 8, a total of 13
            // and an average of 6.5.
            Assert.Equal(10, (int) saved["Makespan"]);
            Assert.Equal(8, (int) saved["MaxWaitingTime"]);
            Assert.Equal(6.5, (double) saved["AvgWaitingTime"]);
            Assert.Equal(13, (int) saved["TotalWaitingTime"]);
            // A released task that is not delivered yet has no waiting time.
            stats.TaskAvailable(Make(3), 2);
            stats.SaveStatistics(file);
            Assert.Equal(13, (int) JObject.Parse(File.ReadAllText(file))["TotalWaitingTime"]);
            // Releasing an id twice is rejected. Picking up or delivering an id that was never
            // released is rejected too.
            Assert.Equal("task with id 1 is already available", Assert.Throws<ArgumentException>(() => stats.TaskAvailable(Make(1), 6)).Message);
            Assert.Equal("task with id 2 is not available", Assert.Throws<ArgumentException>(() => stats.TaskPickedUp(Make(2), 6)).Message);
            Assert.Equal("task with id 2 is not available", Assert.Throws<ArgumentException>(() => stats.TaskDelivered(Make(2), 6)).Message);
        }

        [Fact]
        public void RandomTasksTakeFreeDistinctEndpoints()
        {
            // Only RandomTasks is set in the replacement warehouse.json, so tasks are drawn at
            // random instead of coming from the shipped list.
            var manager = Sim.Play("OnlineCentralized", assets: Sim.Assets("warehouse.json", """{"RandomTasks": true}""")).Manager;
            Sim.Frames(1);

            // Two tasks on four endpoints: each new task must take the two that its predecessor freed.
            for (var id = 2; id < 12; id++)
            {
                Assert.Equal(4, manager.currentTasks.Keys.SelectMany(task => new[] {task.PickUp, task.Delivery}).Distinct().Count());
                // allTasks is indexed by task id, so id - 2 is the oldest task still in the pool
                // of two.
                manager.RemoveTask(manager.allTasks[id - 2]);
                manager.AddNewTask();
                Assert.True(manager.currentTasks.ContainsKey(manager.allTasks[id]));
            }
            var last = manager.allTasks[11];
            Assert.Equal(manager.currentTasks[last], manager.endPoints[last.PickUp].GetComponent<Renderer>().material.color);
        }

        [Fact]
        public void TaskPoolRejectsAFullSetMissingColoursAndUnknownTasks()
        {
            var manager = Sim.Play("OnlineCentralized").Manager;
            var unknown = new Task(new Position(1, 1), new Position(3, 1), 0, 1) {TaskId = 7};

            // The pool is already full right after Play, so adding another task fails.
            Assert.Equal("currentTasks is full", Assert.Throws<Exception>(manager.AddNewTask).Message);
            Assert.StartsWith("task was not assigned and cannot be removed", Assert.Throws<Exception>(() => manager.RemoveTask(unknown)).Message);
            // Removing the entry from the dictionary directly bypasses RemoveTask, so the colour
            // is not returned to the pool and the next add runs out of colours.
            manager.currentTasks.Remove(manager.allTasks[0]);
            Assert.Equal("no colors left", Assert.Throws<Exception>(manager.AddNewTask).Message);
        }
    }
}
