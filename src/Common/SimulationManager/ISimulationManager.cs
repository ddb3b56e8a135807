/*
 * Shared simulation state that robots, the floor and endpoints all read and write through one
 * object. currentNodes is keyed by robot GameObject instance ID, currentTasks maps each active
 * task to its display colour, and endPoints maps grid positions to endpoint objects. The
 * collisions flag is global, so one collision halts every robot's movement.
 */
using System.Collections.Generic;
using Common.Scripts;
using Common.SideChannels;
using Common.Warehouse;
using UnityEngine;

namespace Common.SimulationManager
{
    public interface ISimulationManager
    {
        WarehouseParameters parameters { get; set; }
        bool online { get; }
        int timeStep { get; set; }
        string warehouseConfigFile { get; set; }
        string tasksListFile { get; set; }
        string statsPath { get; set; }
        HashSet<Color> assignedColors { get; set; }
        HashSet<Color> notAssignedColors { get; set; }
        Dictionary<Position, GameObject> endPoints { get; set; }
        Dictionary<Task, Color> currentTasks { get; set; }
        Task[] remainingTasks { get; set; }
        int currentTaskID { get; set; }
        Dictionary<int, Task> allTasks { get; set; }
        Dictionary<int, Node> currentNodes { get; set; }
        Dictionary<int, GameObject> robotGameObjects { get; set; }
        bool collisions { get; set; }
        bool simulationDone { get; set; }
        bool firstActionReceived { get; set; }
        
        EnvSideChannel envChannel { get; set; }
        TaskSideChannel taskChannel { get; set; }
        Statistics stats { get; set; }
        
        Node GetCurrentNode(int instanceID);
        
        void RemoveTask(Task task);

        void AddNewTask();
        
        void AssignTask(int taskID, int instanceID);
        
        MonoBehaviour GetMonoBehaviour();
    }
}
