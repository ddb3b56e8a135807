/*
 * Plain MonoBehaviour manager for an offline run in which each RobotOfflineDecentralized robot
 * requests its own decisions. Awake sets up the warehouse. After that, each throttled physics tick
 * only keeps time and stops the simulation once no current tasks remain. It never requests
 * decisions and, unlike the centralized managers, does not wait for a trainer connection. Task
 * assignment, removal and node lookups go to SimulationManagerMethods, with the manager itself
 * passed as the shared state.
 */
using System;
using System.Collections.Generic;
using Common.Scripts;
using Common.SimulationManager;
using UnityEngine;

public class SimulationManagerOfflineDecentralized : MonoBehaviour, ISimulationManager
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
        // Passes false, like the other decentralized manager; the centralized ones pass true.
        SimulationManagerMethods.SetUpWarehouse<RobotOfflineDecentralized>(this, robotPrefab, false);
    }


    public void FixedUpdate()
    {
        if (!simulationDone && !collisions)
        {
            counter += 20; //Because of the speed of the agent we cannot have a request decision every timestep

            // There is no Academy check, so timeStep advances even with no trainer attached. With
            // TimeRobotPerTile = 100, one tick is five physics steps.
            if (counter >= parameters.TimeRobotPerTile)
            {
                if (currentTasks.Count == 0)
                {
                    //No more tasks to process, stop simulation
                    SimulationManagerMethods.StopSimulation(this);
                }

                counter = 0;
                // Advances on every tick, including the one that stops the simulation.
                timeStep += 1;
            }
        }
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }

    public void OnGUI()
    {
        if (collisions)
        {
            // Drawn on every GUI pass while collisions is set.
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
            // An ID missing from allTasks throws before any robot is touched.
            throw new Exception("taskID does not coincide to a knows task ID " + taskID);
        }

        var task = allTasks[taskID];
        SimulationManagerMethods.AssignTask<RobotOfflineDecentralized>(this, task, instanceID);
    }
}
