/*
 * Contract a robot component meets so shared robot logic can reach its simulation manager, its
 * Unity behaviour and its task lifecycle.
 */
using Common.Scripts;
using Common.SimulationManager;
using UnityEngine;

namespace Common.Robot
{
    public interface IRobot
    {
        public ISimulationManager simulationManager { get; set; }
        
        public Task assignedTask { get; set; }
        
        public MonoBehaviour GetMonoBehaviour();
        
        public void AssignTask(Task task);
        
        public void PickUp();
        
        public Task Deliver();
    }
}
