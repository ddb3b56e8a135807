/*
 * Single ML-Agents agent that makes the decisions for all robots in an online run. Awake builds
 * the warehouse and spawns RobotOnlineCentralized robots through SimulationManagerMethods, passing
 * this manager so its interface properties serve as the helpers' shared state. Each throttled
 * physics tick either ends the run when currentTasks is empty or requests a decision. The
 * trainer's answer is handed to the shared action helper.
 */
using System;
using System.Collections.Generic;
using Common.Scripts;
using Common.SimulationManager;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

public class SimulationManagerOnlineCentralized : Agent, ISimulationManager
{
    private int counter;

    [SerializeField]
    private GameObject robotPrefab;

    //Purely implementation of interface
    public string warehouseConfigFile { get; set; }
    public string tasksListFile { get; set; }
    public String statsPath { get; set; }
    /// <summary>
    /// A read-only auto-property fixed at true, where the offline managers use an expression body
    /// returning false.
    /// </summary>
    public bool online { get; } = true;

    public int timeStep { get; set; }
    public HashSet<Color> assignedColors { get; set; }
    public HashSet<Color> notAssignedColors { get; set; }
    public Dictionary<Position, GameObject> endPoints { get; set; }
    public Common.Warehouse.WarehouseParameters parameters { get; set; }
    public Dictionary<Common.Scripts.Task, Color> currentTasks { get; set; }
    public Common.Scripts.Task[] remainingTasks { get; set; }
    public int currentTaskID { get; set; }
    public Dictionary<int, Common.Scripts.Task> allTasks { get; set; }
    public Dictionary<int, Node> currentNodes { get; set; }
    public Dictionary<int, GameObject> robotGameObjects { get; set; }
    public bool collisions { get; set; }
    public bool simulationDone { get; set; }
    public bool firstActionReceived { get; set; }
    public Common.SideChannels.EnvSideChannel envChannel { get; set; }
    public Common.SideChannels.TaskSideChannel taskChannel { get; set; }
    public Common.Warehouse.Statistics stats { get; set; }

    private void Awake()
    {
        // true here; the decentralized managers pass false.
        SimulationManagerMethods.SetUpWarehouse<RobotOnlineCentralized>(this, robotPrefab, true);
    }

    public void FixedUpdate()
    {
        if (!simulationDone && !collisions)
        {
            counter += 20; //Because of the speed of the agent we cannot have a request decision every timestep

            // Nothing advances until a trainer is connected. With TimeRobotPerTile = 100, a tick
            // happens every fifth physics step.
            if (counter >= parameters.TimeRobotPerTile && Academy.Instance.IsCommunicatorOn)
            {
                if (currentTasks.Count == 0)
                {
                    //No more tasks to process, stop simulation
                    SimulationManagerMethods.StopSimulation(this);
                }
                else
                {
                    RequestDecision();
                }
                counter = 0;
                // One timeStep per decision tick, counted on the stopping tick too.
                timeStep += 1;
            }
        }
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        SimulationManagerMethods.CollectObservations(this, sensor);
    }

    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        // Same robot type as in Awake.
        SimulationManagerMethods.OnActionReceived<RobotOnlineCentralized>(this, actionBuffers);
    }
    
    void OnGUI()
    {
        if (collisions)
        {
            // Shown on every GUI pass while collisions is set.
            SimulationManagerMethods.ShowCollisionMessage(this);
        }
    }



    public Node GetCurrentNode(int instanceID)
    {
        return SimulationManagerMethods.GetCurrentNode(this, instanceID);
    }

    public void RemoveTask(Common.Scripts.Task task)
    {
        SimulationManagerMethods.RemoveTask(this, task);
    }

    public void AddNewTask()
    {
        SimulationManagerMethods.AddNewTask(this);
    }

    public void AssignTask(int taskID, int instanceID)
    {
        if (!allTasks.ContainsKey(taskID))
        {
            // Unknown IDs throw a plain Exception before the helper runs.
            throw new Exception("taskID does not coincide to a knows task ID " + taskID);
        }

        var task = allTasks[taskID];
        SimulationManagerMethods.AssignTask<RobotOnlineCentralized>(this, task, instanceID);
    }
}
