/*
 * Drives the warehouse scene frame by frame through Sim with a scripted trainer, and checks when
 * decisions are taken and what they do. It covers the centralized manager's single brain against
 * per-robot decisions, task assignment, motion toward a node, and the stop after a robot enters a
 * wall. Each script is a JSON list of rounds that the trainer answers in order. The asserts show a
 * Move entry [1, 3, 4, 90, ...] taking the robot at index 1 to row 3, column 4, facing 90, while
 * robot 0 keeps its node (2,1) 0. The last test runs the program's entry point instead and reads
 * its console output.
 */
using System;
using System.IO;
using System.Linq;
using Common.Robot;
using Common.Scripts;
using Example;
using Unity.MLAgents.Policies;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DecisionTests
    {
        [Fact]
        public void CentralizedManagerDecidesForAllRobotsEachInterval()
        {
            var manager = Sim.Play("OfflineCentralized", """[{"Move": [[1, 3, 4, 90, 0, 0]]}]""").Manager;
            var brain = ((Component) manager).GetComponent<BehaviorParameters>().BrainParameters;
            // Eight observations and twelve discrete actions equal the per-robot sizes sent on the
            // env channel, 4 and 6, times the two robots.
            Assert.Equal(8, brain.VectorObservationSize);
            Assert.Equal(12, brain.ActionSpec.NumDiscreteActions);

            // The first request comes on the frame after a full interval: after 25 frames no round
            // has been played, and the 26th frame plays the first.
            Sim.Frames(Sim.Interval);
            Assert.Equal(0, Sim.Trainer.RoundsPlayed);
            Sim.Frames(1);

            Assert.Equal(1, Sim.Trainer.RoundsPlayed);
            Assert.Equal(1, manager.timeStep);
            var ids = manager.robotGameObjects.Keys.ToArray();
            Assert.Equal(new Node(new Position(2, 1), 0), manager.currentNodes[ids[0]]);
            Assert.Equal(new Node(new Position(3, 4), 90), manager.currentNodes[ids[1]]);
        }

        [Fact]
        public void DecentralizedRobotsEachDecideForThemselves()
        {
            var manager = Sim.Play("OnlineDecentralized", """[{"Move": [[1, 3, 4, 90, 0, 0]]}]""").Manager;

            Sim.Rounds(1);

            // Decentralized mode puts no BehaviorParameters on the manager, yet both robots still
            // reach the same nodes as in the centralized test.
            Assert.Null(((Component) manager).GetComponent<BehaviorParameters>());
            var ids = manager.robotGameObjects.Keys.ToArray();
            Assert.Equal(new Node(new Position(2, 1), 0), manager.currentNodes[ids[0]]);
            Assert.Equal(new Node(new Position(3, 4), 90), manager.currentNodes[ids[1]]);
        }

        [Theory]
        [InlineData("OnlineCentralized", 0)]
        [InlineData("OfflineDecentralized", 3)]
        public void WithoutATrainerNoDecisionIsTakenWhileDecentralizedTimeRuns(string mode, int timeStep)
        {
            // With no script, Sim sets no trainer, so no action ever arrives. The centralized
            // clock stays at 0, the decentralized one still advances once per interval to reach 3
            // after 75 frames, and the waiting label stays on.
            var scene = Sim.Play(mode);

            Sim.Frames(3 * Sim.Interval);

            Assert.Equal(timeStep, scene.Manager.timeStep);
            Assert.False(scene.Manager.firstActionReceived);
            Assert.True(scene.Label.enabled);
        }

        [Fact]
        public void AssignmentOnTheTaskChannelColoursTheRobotAndUnknownTasksThrow()
        {
            var manager = Sim.Play("OfflineCentralized", """[{"Assign": [[1, 0]]}, {"Assign": [[9, 1]]}]""").Manager;

            Sim.Rounds(1);

            var robot = manager.robotGameObjects.Values.First();
            var task = manager.allTasks[1];
            Assert.Same(task, robot.GetComponent<IRobot>().assignedTask);
            Assert.Equal(manager.currentTasks[task], robot.transform.Find("Agent").Find("AgentCube_Blue").GetComponent<Renderer>().material.color);
            // The second round names task 9, which is not among the tasks, and the frame that
            // reads it throws with exactly this message.
            var error = Assert.Throws<Exception>(() => Sim.Rounds(2));
            Assert.Equal("taskID does not coincide to a knows task ID 9", error.Message);
        }

        [Fact]
        public void RobotMovesAndTurnsTowardItsNodeAtTileSpeed()
        {
            var manager = Sim.Play("OfflineCentralized", """[{"Move": [[0, 1, 1, 90, 0, 0]]}]""").Manager;
            var robot = manager.robotGameObjects.Values.First().transform;

            Sim.Rounds(1);

            // One 0.02 s step of a 0.5 s tile: 0.04 tiles and 3.6 of the 90 degrees.
            Assert.Equal(1.96f, robot.position.x, 4);
            Assert.Equal(3.6f, robot.eulerAngles.y, 2);
            // Rounds(1) left the robot one step in. 23 more frames make 24 steps, 2 - 24 × 0.04 =
            // 1.04, and the 25th step lands it on row 1 at the full 90 degrees.
            Sim.Frames(Sim.Interval - 2);
            Assert.Equal(1.04f, robot.position.x, 4);
            Sim.Frames(1);
            Assert.Equal(1, robot.position.x, 4);
            Assert.Equal(1, robot.position.z, 4);
            Assert.Equal(90, robot.eulerAngles.y, 2);
        }

        [Fact]
        public void EnteringAWallStopsMotionAndDecisionsAndShowsCollision()
        {
            var manager = Sim.Play("OnlineDecentralized", """[{"Move": [[0, 2, 0, 0, 0, 0]]}, {}, {}]""").Manager;
            var robot = manager.robotGameObjects.Values.First().transform;
            Sim.Rounds(1);
            Assert.False(manager.collisions);

            // Within one interval the move toward (2,0) sets collisions and draws the single
            // Collision! label.
            Sim.Frames(Sim.Interval);

            Assert.True(manager.collisions);
            Assert.Equal(new[] {"Collision!"}, GUI.labels);
            var at = robot.position;
            // Two more intervals neither move the robot nor ask for the two rounds left in the
            // script.
            Sim.Frames(2 * Sim.Interval);
            Assert.Equal(at, robot.position);
            Assert.Equal(1, Sim.Trainer.RoundsPlayed);
        }

        [Fact]
        public void TheStartEndsAfterACollisionWithRoundsLeftInTheScript()
        {
            var assets = Sim.Assets();
            var script = Path.Combine(assets, "script.json");
            File.WriteAllText(script, """[{"Move": [[0, 2, 0, 0, 0, 0]]}, {}, {}]""");
            // The entry point writes to the console, so its output is captured in Sim.Output
            // before the run starts.
            Console.SetOut(Sim.Output = new StringWriter());

            // Runs the program's entry point on a worker task with mode, assets folder and script
            // path, so the 30-second wait below can fail the test if the run never returns.
            var run = System.Threading.Tasks.Task.Run(() => typeof(WarehouseScene).Assembly.EntryPoint.Invoke(null, new object[] {new[] {"OfflineCentralized", assets, script}}));

            Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "the run did not end");
            // Only the text after the first "at the end" is checked: it must report the collision
            // and print no statistics.
            var end = Sim.Output.ToString().Split("at the end")[1];
            Assert.Contains("GUI: Collision!", end);
            Assert.DoesNotContain("statistics", end);
        }
    }
}
