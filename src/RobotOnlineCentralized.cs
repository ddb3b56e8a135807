/*
 * Robot component with no decision logic of its own: Unity's start, physics-step and trigger
 * callbacks, and the IRobot task calls, are forwarded to the shared RobotMethods helpers.
 */
using Common.Robot;
using UnityEngine;

public class RobotOnlineCentralized : MonoBehaviour, IRobot
{
    [SerializeField] private Material idleColor;


    public Common.SimulationManager.ISimulationManager simulationManager { get; set; }

    public Common.Scripts.Task assignedTask { get; set; }


    // Start is called before the first frame update
    private void Start()
    {
        RobotMethods.InitializeRobotAtStart(this);
    }

    private void FixedUpdate()
    {
        RobotMethods.UpdatePosition(this);
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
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
        // The idle material's colour from the inspector is passed to the delivery helper.
        return RobotMethods.Deliver(this, idleColor.color);
    }
}
