/*
 * Single ML-Agents agent that decides for every robot in an offline run. Awake builds the
 * warehouse and spawns RobotOfflineCentralized robots through SimulationManagerMethods. The
 * manager passes itself to each helper, so its interface properties act as the state they work on.
 * On each throttled physics tick it stops the simulation if no current tasks remain, or else
 * requests a decision. The trainer's answer arrives in OnActionReceived and goes to the shared
 * helper.
 */
using System;
using System.Collections.Generic;
using Common.Scripts;
using Common.SimulationManager;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

public class SimulationManagerOfflineCentralized : Agent, ISimulationManager
{
    private int counter;

    [SerializeField]
    private GameObject robotPrefab;

    //Purely implementation of interface
    public string warehouseConfigFile { get; set; }
    public string tasksListFile { get; set; }
    public String statsPath { get; set; }
    public bool online => false;


    public int timeStep { get; set; }
    public HashSet<Color> assignedColors { get; set; }
    public HashSet<Color> notAssignedColors { get; set; }
    public Dictionary<Position, GameObject> endPoints { get; set; }
    public Common.Warehouse.WarehouseParameters parameters { get; set; }
    public Dictionary<Common.Scripts.Task, Color> currentTasks { get; set; }
    public Common.Scripts.Task[] remainingTasks { get; set; }
    public int currentTaskID { get; set; }
    public Dictionary<int, Common.Scripts.Task> allTasks { get; set; }
    public Dictionary<int, Common.Scripts.Node> currentNodes { get; set; }
    public Dictionary<int, GameObject> robotGameObjects { get; set; }
    public bool collisions { get; set; }
    public bool simulationDone { get; set; }
    public bool firstActionReceived { get; set; }
    public Common.SideChannels.EnvSideChannel envChannel { get; set; }
    public Common.SideChannels.TaskSideChannel taskChannel { get; set; }
    public Common.Warehouse.Statistics stats { get; set; }

    private void Awake()
    {
        // This manager passes true; both decentralized managers pass false.
        SimulationManagerMethods.SetUpWarehouse<RobotOfflineCentralized>(this, robotPrefab, true);
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }

    public void FixedUpdate()
    {
        if (!simulationDone && !collisions)
        {
            counter += 20; //Because of the speed of the agent we cannot have a request decision every timestep

            // Ticks advance only while a trainer is connected. With TimeRobotPerTile = 60, the
            // counter reaches 60 on the third physics step, so one timeStep spans three steps.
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
                // timeStep counts decision ticks, not physics steps, and also advances on the tick
                // that stops the simulation.
                timeStep += 1;
            }
        }
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        SimulationManagerMethods.CollectObservations(this, sensor);
    }

    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        // The robot type argument matches the one used in Awake.
        SimulationManagerMethods.OnActionReceived<RobotOfflineCentralized>(this, actionBuffers);
    }
    
    void OnGUI()
    {
        if (collisions)
        {
            // Drawn on every GUI pass for as long as collisions stays set.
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
        // An unknown task ID throws a plain Exception before the helper is reached.
        if (!allTasks.ContainsKey(taskID))
        {
            throw new Exception("taskID does not coincide to a knows task ID " + taskID);
        }

        var task = allTasks[taskID];
        SimulationManagerMethods.AssignTask<RobotOfflineCentralized>(this, task, instanceID);
    }
}
