/*
 * ML-Agents robot that requests its own decisions. FixedUpdate throttles RequestDecision, and the
 * observation and action callbacks pass the sensor and action buffers straight to RobotMethods.
 * The task and collision calls are forwarded there as well. simulationManager has to be assigned
 * before the first FixedUpdate, which reads it.
 */
using Common.Robot;
using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;

public class RobotOnlineDecentralized : Agent, IRobot
{
    private int counter;

    [SerializeField]
    private Material idleColor;

    public Common.SimulationManager.ISimulationManager simulationManager { get; set; }
    public Common.Scripts.Task assignedTask { get; set; }

    // Start is called before the first frame update
    void Start()
    {
        RobotMethods.InitializeRobotAtStart(this);
    }

    private void FixedUpdate()
    {
        if (!simulationManager.simulationDone && !simulationManager.collisions)
        {
            counter += 20; //Because of the speed of the agent we cannot have a request decision every timestep
            // Example: if TimeRobotPerTile is 60, the counter hits 60 on the third physics step,
            // asks for a decision and restarts from 0. Without a connected trainer it is never
            // reset.
            if (counter >= simulationManager.parameters.TimeRobotPerTile && Academy.Instance.IsCommunicatorOn)
            {
                RequestDecision();
                counter = 0;
            }
        }

        // Position updates run on every step, whether or not a decision was requested.
        RobotMethods.UpdatePosition(this);  
    }
    
    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        RobotMethods.CollectObservations(this, sensor);
    }

    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        RobotMethods.OnActionReceived(this, actionBuffers, idleColor.color);
    }

    private void OnTriggerEnter(Collider other)
    {
        RobotMethods.CollisionEvent(this);
    }


    public void AssignTask(Common.Scripts.Task task)
    {
        RobotMethods.AssignTask(this, task);
    }

    public void PickUp()
    {
        RobotMethods.PickUp(this);
    }

    public Common.Scripts.Task Deliver()
    {
        return RobotMethods.Deliver(this, idleColor.color);
    }
}
