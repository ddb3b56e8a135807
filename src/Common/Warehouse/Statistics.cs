using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Common.SimulationManager;
using Common.Scripts;
using Newtonsoft.Json;

namespace Common.Warehouse
{

    /// <summary>
    /// Class that keeps track of statistics about task times and can output the result to a file.
    /// </summary>
    public class Statistics
    {
        /// <summary>
        /// Read only when saving, for the robot count and priority importance that head the output
        /// file.
        /// </summary>
        private ISimulationManager SimulationManager;
        /// <summary>
        /// Keyed by task id; a task must be registered here through TaskAvailable before it can be
        /// picked up or delivered.
        /// </summary>
        private readonly Dictionary<int, TaskTimeSteps> taskTimeSteps = new();
        /// <summary>
        /// Filled only on delivery, so a task that was never delivered has no priority entry in the
        /// output.
        /// </summary>
        private readonly Dictionary<int, int> taskPriorities = new();
        private readonly Stopwatch stopwatch = new();

        public Statistics(ISimulationManager simulationManager)
        {
            SimulationManager = simulationManager;
        }

        /// <summary>
        /// Saves collected statistics to the specified file.
        /// </summary>
        /// <param name="file">The path to the file to save the statistics.</param>
        public void SaveStatistics(string file)
        {
            // Max and Average throw on an empty sequence, so saving needs at least one delivered
            // task.
            var durations = ComputeWaitingTimes();
            File.WriteAllText(file,
                JsonConvert.SerializeObject(new
                    {
                        SimulationManager.parameters.NumberOfRobots,
                        SimulationManager.parameters.PriorityImportance,
                        CarculationTime = stopwatch.Elapsed.TotalMilliseconds,
                        Makespan = ComputeMakespan(),
                        MaxWaitingTime = durations.Max(),
                        AvgWaitingTime = durations.Average(),
                        TotalWaitingTime = durations.Sum(),
                        TaskTimeSteps = taskTimeSteps,
                        TaskPriorities = taskPriorities
                    },
                    Formatting.Indented));
        }

        /// <summary>
        /// Start resumes a stopwatch without resetting it, so repeated start and stop pairs add up
        /// into one elapsed time.
        /// </summary>
        public void StartTime()
        {
            stopwatch.Start();
        }

        public void StopTime()
        {
            stopwatch.Stop();
        }

        /// <summary>
        /// Stores the timestep when a task became available
        /// </summary>
        /// <param name="task">Task that became available</param>
        /// <param name="timeStep">The timestep of the task's release</param>
        public void TaskAvailable(Task task, int timeStep)
        {
            // A duplicate id throws instead of overwriting, so a task's release time cannot be
            // moved later by mistake.
            if (taskTimeSteps.ContainsKey(task.TaskId)) throw new ArgumentException("task with id " + task.TaskId + " is already available");
            taskTimeSteps.Add(task.TaskId, new TaskTimeSteps(timeStep));
        }

        /// <summary>
        /// Stores the timestep when a task is picked up by a robot
        /// </summary>
        /// <param name="task">Task that is picked up</param>
        /// <param name="timeStep">The timestep the task was picked up</param>
        public void TaskPickedUp(Task task, int timeStep)
        {
            if (!taskTimeSteps.ContainsKey(task.TaskId))
                throw new ArgumentException("task with id " + task.TaskId + " is not available");
            // A second pickup of the same task overwrites the earlier timestep.
            taskTimeSteps[task.TaskId].PickedUp = timeStep;
        }

        /// <summary>
        /// Stores the timesteps when a task has been delivered by a robot
        /// </summary>
        /// <param name="task">Task that is delivered</param>
        /// <param name="timeStep">The timestep the task was delivered</param>
        public void TaskDelivered(Task task, int timeStep)
        {
            if (!taskTimeSteps.ContainsKey(task.TaskId)) throw new ArgumentException("task with id " + task.TaskId + " is not available");

            taskTimeSteps[task.TaskId].Delivered = timeStep;
            // The priority is captured at delivery time, so a later change to the task's priority
            // does not reach the file.
            taskPriorities[task.TaskId] = task.Priority;
        }

        /// <summary>
        /// Timesteps of one task, from release through pickup to delivery.
        /// </summary>
        private class TaskTimeSteps
        {
            public int Available;
            public int PickedUp;
            public int Delivered;

            public TaskTimeSteps(int timeStepAvailable)
            {
                Available = timeStepAvailable;
                // int.MaxValue marks a step that has not happened yet.
                PickedUp = int.MaxValue;
                Delivered = int.MaxValue;
            }
        }

        /// <summary>
        /// The latest delivery timestep over all tasks; any undelivered task makes this
        /// int.MaxValue.
        /// </summary>
        private int ComputeMakespan()
        {
            return taskTimeSteps.Values.Select(times => times.Delivered).Max();
        }

        /// <summary>
        /// Counts both the release step and the delivery step, so release 3 and delivery 7 give 5.
        /// An undelivered task has no waiting time yet and is left out.
        /// </summary>
        private IEnumerable<int> ComputeWaitingTimes()
        {
            // + 1 because otherwise the waiting time would become 0 when it should be 1
            return taskTimeSteps.Values.Where(times => times.Delivered != int.MaxValue)
                .Select(times => times.Delivered - times.Available + 1);
        }
    }
}
