/*
 * Puts the waiting text on this object's Text component at start and hides it once the simulation
 * manager reports its first action from the model.
 */
using Common.SimulationManager;
using UnityEngine;
using UnityEngine.UI;
using Constants = DefaultNamespace.Constants;

namespace Common.Scripts
{
    /// <summary>
    /// Shows a waiting message until the simulation begins.
    /// </summary>
    public class CanvasScript : MonoBehaviour
    {
        [SerializeField] private MonoBehaviour SimulationController;
        
        private ISimulationManager simulationManager;
        private bool labelShown;

        private void Start()
        {
            simulationManager = SimulationController as ISimulationManager;
            gameObject.GetComponent<Text>().text = Constants.WAITING_MESSAGE;
            labelShown = true;
        }

        // Update is called once per frame
        void Update()
        {
            // labelShown makes the hide run only once; firstActionReceived is set by
            // OnActionReceived when the first model action arrives.
            if (simulationManager.firstActionReceived && labelShown)
            {
                labelShown = false;
                gameObject.GetComponent<Text>().enabled = false;
            }
        }
    }
}
