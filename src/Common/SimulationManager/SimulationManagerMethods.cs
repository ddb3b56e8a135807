using System;
using System.IO;
using System.Linq;
using Common.Robot;
using Common.Scripts;
using Common.SideChannels;
using Common.Warehouse;
using DefaultNamespace;
using Newtonsoft.Json;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.SideChannels;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = System.Random;
using Task = Common.Scripts.Task;

namespace Common.SimulationManager
{
    /// <summary>
    /// Contains methods that can be used with any warehouse using any robot type.
    /// </summary>
    public static class SimulationManagerMethods
    {
        /// <summary>
        /// Sets up the warehouse environment.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        /// <param name="robotPrefab">The game object of the robot prefab.</param>
        /// <param name="isDecisionMaker">Whether the warehouse environment is a decision maker.</param>
        public static void SetUpWarehouse<T>(ISimulationManager simulationManager, GameObject robotPrefab, bool isDecisionMaker) where T : IRobot
        {
            // Order matters: statistics must exist before tasks are registered, colours and
            // endpoints before tasks take them, robots before the start message lists their ids,
            // and channels before anything is sent.
            SetUpStatistics(simulationManager);
            ReadInput(simulationManager);
            CreateColors(simulationManager);
            SetUpEndPoints(simulationManager);
            InitializeCurrentTasks(simulationManager);
            SetUpRobots<T>(simulationManager, robotPrefab);
            SetUpSideChannels(simulationManager);

            if (isDecisionMaker)
            {
                SetUpBehaviorParameters(simulationManager);
            }

            StartSimulation(simulationManager);
        }

        /// <summary>
        /// Gets the current node of a robot instance.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        /// <param name="instanceID">The instance ID of the robot.</param>
        /// <returns>The current node of the robot.</returns>
        public static Node GetCurrentNode(ISimulationManager simulationManager, int instanceID)
        {
            return simulationManager.currentNodes[instanceID];
        }

        /// <summary>
        /// Assign a task to a robot.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        /// <param name="task">The task that will be assigned.</param>
        /// <param name="instanceID">The instance ID of the robot which will be given the task.</param>
        public static void AssignTask<T>(ISimulationManager simulationManager, Task task, int instanceID) where T : IRobot
        {
            simulationManager.robotGameObjects[instanceID].GetComponent<T>().AssignTask(task);
        }

        /// <summary>
        /// Adds a new task automatically.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        /// <exception cref="Exception">If no new task can be added.</exception>
        public static void AddNewTask(ISimulationManager simulationManager)
        {
            // There is one colour per concurrent task slot, so a full task set and an empty colour
            // pool both mean no room for a new task.
            if (simulationManager.currentTasks.Count == simulationManager.parameters.NumberOfTasks)
                throw new Exception("currentTasks is full");
            if (simulationManager.notAssignedColors.Count == 0)
                throw new Exception("no colors left");

            var newTask = GetNewTask(simulationManager);

            // With a predefined list that has run out, nothing is added and the colour stays in
            // the pool.
            if (newTask == null) return;

            // The colour moves from the free pool to the assigned set so that no two concurrent
            // tasks share a colour.
            var color = simulationManager.notAssignedColors.ElementAt(0);
            simulationManager.notAssignedColors.Remove(color);
            simulationManager.assignedColors.Add(color);
            simulationManager.currentTasks.Add(newTask, color);
            simulationManager.stats.TaskAvailable(newTask, simulationManager.timeStep);
            // currentTasks must already hold the task, because the endpoints look up its colour
            // there.
            simulationManager.endPoints[newTask.PickUp].GetComponent<EndPoint>().SetAsPickUp(newTask);
            simulationManager.endPoints[newTask.Delivery].GetComponent<EndPoint>().SetAsDelivery(newTask);

            var message = JsonConvert.SerializeObject(new
            {
                newTask
            });
            simulationManager.taskChannel.SendEnv(message);

            // Unlike the initial setup, this uses the indexer, so a repeated id overwrites instead
            // of throwing.
            simulationManager.allTasks[newTask.TaskId] = newTask;
        }

        /// <summary>
        /// Removes a task from assigned tasks.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        /// <param name="task">Task that needs to be removed</param>
        /// <exception cref="Exception">If the task could not be removed.</exception>
        public static void RemoveTask(ISimulationManager simulationManager, Task task)
        {
            if (!simulationManager.currentTasks.ContainsKey(task))
                throw new Exception("task was not assigned and cannot be removed: " + task);
            
            var color = simulationManager.currentTasks[task];
            simulationManager.endPoints[task.PickUp].GetComponent<EndPoint>().ResetColors();
            simulationManager.endPoints[task.Delivery].GetComponent<EndPoint>().ResetColors();
            // The colour goes back to the free pool so the next added task can reuse it.
            simulationManager.assignedColors.Remove(color);
            simulationManager.notAssignedColors.Add(color);
            simulationManager.currentTasks.Remove(task);
        }
        
        /// <summary>
        /// Collects observations for the reinforcement learning model about the robots' locations and orientation.
        /// The format of an observation is [instanceID, row, column, degrees].
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        /// <param name="sensor">The sensor used to collect observations.</param>
        public static void CollectObservations(ISimulationManager simulationManager, VectorSensor sensor)
        {
            // Each robot adds four values, in dictionary order, which must agree with
            // OBSERVATION_SIZE.
            foreach (var instance in simulationManager.currentNodes)
            {
                sensor.AddObservation(instance.Key);
                sensor.AddObservation(instance.Value.GridPosition.Row);
                sensor.AddObservation(instance.Value.GridPosition.Column);
                sensor.AddObservation(instance.Value.Degrees);
            }
        }

        /// <summary>
        /// Processes the action received from the reinforcement learning model and updates the simulation manager and robot instances accordingly.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        /// <param name="actionBuffers">The buffer of discrete actions received from the model.</param>
        public static void OnActionReceived<T>(ISimulationManager simulationManager, ActionBuffers actionBuffers) where T : IRobot
        {
            // Once set, the flag stays true; it hides the waiting label.
            if (!simulationManager.firstActionReceived)
            {
                simulationManager.firstActionReceived = true;
            }

            for (var agent = 0; agent < simulationManager.parameters.NumberOfRobots; agent++)
            {
                // The flat action buffer holds ACTION_SIZE values per robot, one after another.
                // With an ACTION_SIZE of 6, robot 2 reads indexes 12 to 17.
                var action = actionBuffers.DiscreteActions
                    .Skip(agent * Constants.ACTION_SIZE) //skipping the actions of the previous agents
                    .Take(Constants.ACTION_SIZE) //only take the action of the current agent
                    .ToArray();

                // The robot is identified by the id the model sends, not by its slot; both the
                // position and the flags apply to that id.
                var instanceId = action[0];
                var posRow = action[1];
                var posCol = action[2];
                var degrees = action[3];
                var pickUp = action[4];
                var deliver = action[5];
                simulationManager.currentNodes[instanceId] = new Node(new Position(posRow, posCol), degrees);
                if (pickUp == 1)
                {
                    simulationManager.robotGameObjects[instanceId].gameObject.GetComponent<T>().PickUp();
                }

                if (deliver == 1)
                {
                    var deliveredTask =
                        simulationManager.robotGameObjects[instanceId].gameObject.GetComponent<T>().Deliver();
                    // The delivered task is removed before a replacement is added, so its colour
                    // and slot are free again.
                    RemoveTask(simulationManager, deliveredTask);
                    AddNewTask(simulationManager);
                }
            }
        }

        /// <summary>
        /// Reads the input from the input/output file and deserializes it.
        /// Reads warehouse parameters and tasks.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        private static void ReadInput(ISimulationManager simulationManager)
        {
            var io = JsonConvert.DeserializeObject<InputOutput>(
                File.ReadAllText(Application.streamingAssetsPath + Constants.PATH_INPUT_OUTPUT));
            // DeserializeObject returns null for empty or null JSON content.
            if (io == null)
                throw new JsonException(
                    "Could not deserialize InputOutput file, make sure it exists and contains Json");
            if (io.ConfigFile == null) throw new ArgumentNullException(nameof(io.ConfigFile));
            if (io.StatsFile == null) throw new ArgumentNullException("StatsFile");
            simulationManager.warehouseConfigFile = Application.streamingAssetsPath + "/" + io.ConfigFile;
            simulationManager.tasksListFile = Application.streamingAssetsPath + "/" + io.TasksFile;
            simulationManager.statsPath = Application.streamingAssetsPath + "/" + io.StatsFile;

            simulationManager.parameters =
                new ReadConfig(simulationManager.warehouseConfigFile, simulationManager.online).Parameters;

            // In the offline setting the whole task set must come from a list.
            if (!simulationManager.online && simulationManager.parameters.RandomTasks)
                throw new ArgumentException("In offline setting random tasks should be set to false");

            if (!simulationManager.parameters.RandomTasks)
            {
                simulationManager.remainingTasks = new ReadTasks(simulationManager.tasksListFile,
                    simulationManager.parameters.Matrix, Constants.CODE_ENDPOINT, !simulationManager.online).ListOfTasks;
                if (simulationManager.remainingTasks.Length < simulationManager.parameters.NumberOfTasks)
                    throw new ArgumentException("given predefined set of tasks should contain at least: " +
                                                simulationManager.parameters.NumberOfTasks + " Tasks");
                // In the offline setting the list must match the task count exactly; online it may
                // be longer and supplies replacements.
                if (!simulationManager.online &&
                    simulationManager.remainingTasks.Length != simulationManager.parameters.NumberOfTasks)
                    throw new ArgumentException("given predefined set of tasks should contain " +
                                                simulationManager.parameters.NumberOfTasks + " Tasks");
            }
        }
        
        /// <summary>
        /// A temporary label displayed in the middle of the screen to indicate a collision between robots.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        public static void ShowCollisionMessage(ISimulationManager simulationManager)
        {
            GUI.Box(new Rect(50, 50, 100, 25), "Collision!");
        }

        /// <summary>
        /// Sets up the robots on the scene, sending initial data.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        /// <param name="robotPrefab">The game object of the robot prefab.</param>
        private static void SetUpRobots<T>(ISimulationManager simulationManager, GameObject robotPrefab) where T : IRobot
        {
            simulationManager.currentNodes = new();
            simulationManager.robotGameObjects = new();

            // InitialNodes is indexed by robot slot, so it needs at least NumberOfRobots entries.
            for (var i = 0; i < simulationManager.parameters.NumberOfRobots; i++)
            {
                var robot = Object.Instantiate(robotPrefab);
                var robotComponent = robot.GetComponent<T>();
                robotComponent.simulationManager = simulationManager;
                // Robots are keyed by Unity instance id, which is also the id used in actions and
                // observations.
                simulationManager.robotGameObjects.Add(robot.GetInstanceID(), robot);
                simulationManager.currentNodes.Add(robot.GetInstanceID(),
                    simulationManager.parameters.InitialNodes[i]);
            }
        }

        /// <summary>
        /// Sets up the side channels which are used to send and receive environment information between the
        /// simulation manager and python model.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        private static void SetUpSideChannels(ISimulationManager simulationManager)
        {
            simulationManager.envChannel = new EnvSideChannel();
            SideChannelManager.RegisterSideChannel(simulationManager.envChannel);

            simulationManager.taskChannel = new TaskSideChannel();
            SideChannelManager.RegisterSideChannel(simulationManager.taskChannel);
            // The task channel calls back into the manager when assignments arrive.
            simulationManager.taskChannel.SimulationManager = simulationManager;
        }

        /// <summary>
        /// Sets up the behavior parameters that the python model requires.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        private static void SetUpBehaviorParameters(ISimulationManager simulationManager)
        {
            var agent = simulationManager.GetMonoBehaviour();
            var behaviorParameters = agent.GetComponent<BehaviorParameters>();
            // The sizes grow with the robot count: one observation block and one action block per
            // robot, so a single agent controls every robot.
            behaviorParameters.BrainParameters.VectorObservationSize =
                simulationManager.parameters.NumberOfRobots * Constants.OBSERVATION_SIZE;
            // Each branch size is set to 0.
            behaviorParameters.BrainParameters.ActionSpec = ActionSpec.MakeDiscrete(
                Enumerable.Repeat(0,
                    simulationManager.parameters.NumberOfRobots * Constants.ACTION_SIZE).ToArray());
        }

        private static void SetUpStatistics(ISimulationManager simulationManager)
        {
            simulationManager.stats = new Statistics(simulationManager);
        }

        /// <summary>
        /// Creates colors that will be assigned to tasks. Colors are different for each task running concurrently.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        private static void CreateColors(ISimulationManager simulationManager)
        {
            simulationManager.notAssignedColors = new();
            // Colours equal to the layout colours are skipped so that a task's endpoints stay
            // distinguishable from walls, tiles, endpoints and parking.
            var r = new Random();
            while (simulationManager.notAssignedColors.Count <
                   simulationManager.parameters.NumberOfTasks)
            {
                var randomColor = new Color((float) r.NextDouble(), (float) r.NextDouble(),
                    (float) r.NextDouble(), 1);
                if (randomColor.Equals(Constants.COLOR_WALL)
                    || randomColor.Equals(Constants.COLOR_TILE)
                    || randomColor.Equals(Constants.COLOR_ENDPOINT)
                    || randomColor.Equals(Constants.COLOR_PARKING)) continue;
                simulationManager.notAssignedColors.Add(randomColor);
            }
        }

        /// <summary>
        /// Links postions in the matrix to endpoint game objects for color changing purposes.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        private static void SetUpEndPoints(ISimulationManager simulationManager)
        {
            // Endpoint objects start as null; only the positions are collected here.
            simulationManager.endPoints = new();
            for (var i = 0; i < simulationManager.parameters.Matrix.Length; i++)
            {
                // The row length is taken from the first row, so the matrix is treated as
                // rectangular.
                for (var j = 0; j < simulationManager.parameters.Matrix[0].Length; j++)
                {
                    if (simulationManager.parameters.Matrix[i][j] == Constants.CODE_ENDPOINT)
                        simulationManager.endPoints.Add(new Position(i, j), null);
                }
            }
        }
        
        /// <summary>
        /// Initializes the list of current tasks, initial task assignment.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        private static void InitializeCurrentTasks(ISimulationManager simulationManager)
        {
            simulationManager.currentTasks = new();
            simulationManager.assignedColors = new();
            simulationManager.allTasks = new();

            // Fills every task slot at once, taking one colour per task.
            while (simulationManager.currentTasks.Count < simulationManager.parameters.NumberOfTasks)
            {
                var task = GetNewTask(simulationManager);
                var color = simulationManager.notAssignedColors.ElementAt(0);
                simulationManager.notAssignedColors.Remove(color);
                simulationManager.assignedColors.Add(color);
                simulationManager.currentTasks.Add(task, color);
                simulationManager.allTasks.Add(task.TaskId, task);
                // Initial tasks are recorded as available at their own release time rather than at
                // the current timestep.
                simulationManager.stats.TaskAvailable(task, task.ReleaseTime);
            }
        }

        /// <summary>
        /// Creates a new random task or gets the next task from the list, depending on the parameters.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        /// <returns>A new random task or a new task from the list</returns>
        private static Task GetNewTask(ISimulationManager simulationManager)
        {
            if (simulationManager.parameters.RandomTasks)
            {
                var random = new Random();
                var randomPickUp = simulationManager.endPoints.Keys
                    .ElementAt(random.Next(0, simulationManager.endPoints.Count));
                // A pickup is redrawn while any current task already uses that endpoint. If every
                // endpoint is taken, this loop never ends.
                while (simulationManager.currentTasks.Any(task => task.Key.HasEndPoint(randomPickUp)))
                    randomPickUp = simulationManager.endPoints.Keys
                        .ElementAt(random.Next(0, simulationManager.endPoints.Count));
                var randomDelivery = simulationManager.endPoints.Keys
                    .ElementAt(random.Next(0, simulationManager.endPoints.Count));
                // The delivery must be free of current tasks and differ from the pickup, so at
                // least two free endpoints are needed.
                while (simulationManager.currentTasks.Any(task => task.Key.HasEndPoint(randomDelivery)) ||
                       randomDelivery.Equals(randomPickUp))
                    randomDelivery = simulationManager.endPoints.Keys
                        .ElementAt(random.Next(0, simulationManager.endPoints.Count));
                // Random tasks take the next id from the shared counter.
                var newTask = new Task(randomPickUp, randomDelivery, 0, Constants.PRIORITY_LOW)
                {
                    TaskId = simulationManager.currentTaskID++
                };
                return newTask;
            }

            if (simulationManager.remainingTasks.Length == 0) return null;
            var task = simulationManager.remainingTasks[0];
            // The array is copied without its first element on each call.
            simulationManager.remainingTasks = simulationManager.remainingTasks.Skip(1).ToArray();
            return task;
        }

        /// <summary>
        /// Starts the simulation and sends the required parameters to the python script.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        private static void StartSimulation(ISimulationManager simulationManager)
        {
            var message = JsonConvert.SerializeObject(new
            {
                simulationManager.parameters.Matrix,
                simulationManager.parameters.Rotation,
                ACTION_SIZE = Constants.ACTION_SIZE,
                OBSERVATION_SIZE = Constants.OBSERVATION_SIZE,
                simulationManager.parameters.NumberOfRobots,
                simulationManager.parameters.InitialNodes,
                simulationManager.currentTasks.Keys,
                simulationManager.parameters.NumberOfTasks,
                RobotIDs = simulationManager.robotGameObjects.Keys,
                simulationManager.parameters.RandomTasks,
                simulationManager.parameters.PriorityImportance
            });
            // The timer starts just before the start message is sent, so the computation time
            // includes waiting for the model.
            simulationManager.stats.StartTime();
            simulationManager.envChannel.SendEnv(message);
        }

        /// <summary>
        /// Stops the simulation and saves the statistics.
        /// </summary>
        /// <param name="simulationManager">The simulation manager instance.</param>
        public static void StopSimulation(ISimulationManager simulationManager)
        {
            // The stopwatch is stopped before saving, so writing the file does not count toward
            // the computation time.
            simulationManager.simulationDone = true;
            simulationManager.stats.StopTime();
            simulationManager.stats.SaveStatistics(simulationManager.statsPath);
        }
    }
}
