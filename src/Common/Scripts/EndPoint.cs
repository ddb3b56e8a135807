using Common.Warehouse;
using DefaultNamespace;
using UnityEngine;

namespace Common.Scripts
{
    /// <summary>
    /// Script attached to all endpoints in the layout.
    /// Contains logic for displaying the current tasks on endpoints.
    /// </summary>
    public class EndPoint : MonoBehaviour
    {
        public SimulationManager.ISimulationManager simulationManager;

        /// <summary>
        /// Assigns no tasks to this endpoint by resetting it to the endpoint colour.
        /// </summary>
        public void ResetColors()
        {
            gameObject.GetComponent<Renderer>().material.color = Constants.COLOR_ENDPOINT;
            transform.Find(Constants.ENDPOINT_CROSS_PART_1).gameObject.SetActive(false);
            transform.Find(Constants.ENDPOINT_CROSS_PART_2).gameObject.SetActive(false);
            transform.Find(Constants.ENDPOINT_TEXT).gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Sets this endpoint as a pickup point for a task.
        /// </summary>
        /// <param name="task">A task that has this endpoint as a pickup.</param>
        public void SetAsPickUp(Task task)
        {
            // The task must already be in currentTasks, or the lookup throws.
            var color = simulationManager.currentTasks[task];
            gameObject.GetComponent<Renderer>().material.color = color;
            transform.Find(Constants.ENDPOINT_CROSS_PART_1).gameObject.SetActive(false);
            transform.Find(Constants.ENDPOINT_CROSS_PART_2).gameObject.SetActive(false);
            // The release time is shown only for tasks with a nonzero release time, in a colour
            // that contrasts with the endpoint.
            if (task.ReleaseTime != 0)
            {
                transform.Find(Constants.ENDPOINT_TEXT).gameObject.SetActive(true);
                transform.Find(Constants.ENDPOINT_TEXT).gameObject.GetComponent<TextMesh>().text =
                    task.ReleaseTime.ToString();
                transform.Find(Constants.ENDPOINT_TEXT).gameObject.GetComponent<MeshRenderer>().material.color =
                    UtilityMethods.GetNegativeColor(color);
            }
        }
        
        /// <summary>
        /// Sets this endpoint as a delivery point for a task.
        /// </summary>
        /// <param name="task">A task that has this endpoint as a delivery.</param>
        public void SetAsDelivery(Task task)
        {
            // Delivery endpoints show a cross in the contrasting colour, and their text is hidden.
            var color = simulationManager.currentTasks[task];
            gameObject.GetComponent<Renderer>().material.color = color;
            transform.Find(Constants.ENDPOINT_CROSS_PART_1).gameObject.SetActive(true);
            transform.Find(Constants.ENDPOINT_CROSS_PART_2).gameObject.SetActive(true);
            transform.Find(Constants.ENDPOINT_TEXT).gameObject.SetActive(false);
            transform.Find(Constants.ENDPOINT_CROSS_PART_1).GetComponent<Renderer>().material.color =
                UtilityMethods.GetNegativeColor(color);
            transform.Find(Constants.ENDPOINT_CROSS_PART_2).GetComponent<Renderer>().material.color =
                UtilityMethods.GetNegativeColor(color);
        }
    }
}
