/*
 * ML-Agents robot that decides for itself. FixedUpdate asks the trainer for an action at a
 * throttled rate. CollectObservations and OnActionReceived pass the sensor and action buffers to
 * RobotMethods, and the task and collision calls go there too. simulationManager must be set
 * before the first FixedUpdate, which dereferences it.
 */
using Common.Robot;
using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;

public class RobotOfflineDecentralized : Agent, IRobot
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
            // With TimeRobotPerTile = 100, a decision is requested on every fifth physics step
            // (20, 40, 60, 80, 100). With no trainer connected, the counter is never reset and
            // just keeps growing.
            if (counter >= simulationManager.parameters.TimeRobotPerTile && Academy.Instance.IsCommunicatorOn)
            {
                RequestDecision();
                counter = 0;
            }
        }

        // Movement runs on every step, including after the run ends or a collision stops new
        // decisions.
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
