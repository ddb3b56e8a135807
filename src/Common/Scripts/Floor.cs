/*
 * Builds the warehouse floor from the parameter matrix when the scene starts, then frames the
 * camera on it. Each cell becomes a prefab instance placed by row on x and column on z: walls,
 * plain tiles and parking cells use the tile prefab in different colours, while endpoint cells use
 * the endpoint prefab and are registered in the manager's endPoints map. Once the grid exists,
 * every current task marks its pick-up and delivery endpoints. The camera is aimed last, because
 * it uses the bounds of all the child renderers created here.
 */
using System.Collections.Generic;
using Common.SimulationManager;
using Common.Warehouse;
using DefaultNamespace;
using UnityEngine;

namespace Common.Scripts
{
    public class Floor : MonoBehaviour
    {
        [SerializeField]
        private GameObject tileWallPrefab;
        [SerializeField] 
        private GameObject endPointPrefab;
        [SerializeField]
        private Camera mainCamera;
        [SerializeField]
        private MonoBehaviour SimulationController;

        private ISimulationManager simulationManager;
        
        private void Start()
        {
            // SimulationController must be assigned a component that implements
            // ISimulationManager, otherwise the cast gives null and the first access below throws.
            simulationManager = SimulationController as ISimulationManager;

            //instantiate floor with tiles
            for (int row = 0; row < simulationManager.parameters.Matrix.Length; row++)
            {
                // Treats the matrix as rectangular: every row uses the width of row 0.
                for (int column = 0; column < simulationManager.parameters.Matrix[0].Length; column++)
                {
                    GameObject tile;
                    
                    if (simulationManager.parameters.Matrix[row][column] == Constants.CODE_WALL)
                    {
                        tile = Instantiate(tileWallPrefab);
                        tile.GetComponent<Renderer>().material.color = Constants.COLOR_WALL;
                    }
                    else if (simulationManager.parameters.Matrix[row][column] == Constants.CODE_TILE)
                    {
                        tile = Instantiate(tileWallPrefab);
                        tile.GetComponent<Renderer>().material.color = Constants.COLOR_TILE;
                    }
                    else if (simulationManager.parameters.Matrix[row][column] == Constants.CODE_ENDPOINT)
                    {
                        // Endpoints get the manager before ResetColors, and are stored by position
                        // so the task loop below can find them.
                        tile = Instantiate(endPointPrefab);
                        tile.GetComponent<EndPoint>().simulationManager = simulationManager;
                        tile.GetComponent<EndPoint>().ResetColors();
                        //keep a dictionary of endpoints
                        simulationManager.endPoints[new Position(row, column)] = tile;
                        
                    }
                    else
                    {
                        // Any code other than wall, tile or endpoint is drawn as parking.
                        tile = Instantiate(tileWallPrefab);
                        tile.GetComponent<Renderer>().material.color = Constants.COLOR_PARKING;
                    }

                    // Only walls keep an enabled trigger collider, so only walls can raise the
                    // robots' trigger events. Walls also get HEIGHT_WALL instead of HEIGHT_TILE.
                    tile.GetComponent<BoxCollider>().enabled = simulationManager.parameters.Matrix[row][column] == Constants.CODE_WALL;
                    tile.GetComponent<BoxCollider>().isTrigger = simulationManager.parameters.Matrix[row][column] == Constants.CODE_WALL;
                    tile.transform.localScale = new Vector3(Constants.SIZE_TILE, 
                                                            simulationManager.parameters.Matrix[row][column] == Constants.CODE_WALL ? Constants.HEIGHT_WALL : Constants.HEIGHT_TILE, 
                                                            Constants.SIZE_TILE);
                    tile.transform.position = new Vector3(row * Constants.SIZE_TILE, 
                                                          0, 
                                                          column * Constants.SIZE_TILE);
                    // Parenting to this object matters: SetCamera measures the bounds of this
                    // object's children.
                    tile.transform.parent = gameObject.transform;
                }
            }

            //color the endpoints
            foreach (KeyValuePair<Task, Color> kvp in simulationManager.currentTasks)
            {
                // Each task endpoint must be an endpoint cell in the matrix, otherwise the
                // dictionary lookup throws.
                Position pickUpPos = kvp.Key.PickUp;
                Position deliveryPos = kvp.Key.Delivery;
                GameObject pickUpEndPoint = simulationManager.endPoints[pickUpPos];
                GameObject deliveryEndPoint = simulationManager.endPoints[deliveryPos];
                pickUpEndPoint.GetComponent<EndPoint>().SetAsPickUp(kvp.Key);
                deliveryEndPoint.GetComponent<EndPoint>().SetAsDelivery(kvp.Key);
            }
            
            //correctly adjust the camera, so that it can see all squares regardless of the size of the grid
            SetCamera();
        }

        /// <summary>
        /// Needs at least one row, because Matrix[0] is read. For example, a 10 by 20 grid with
        /// SIZE_TILE of 1 gives size 20 and a camera at (21, 20, -1), looking at the centre of the
        /// floor.
        /// </summary>
        private void SetCamera()
        {
            var size = System.Math.Max(simulationManager.parameters.Matrix.Length, simulationManager.parameters.Matrix[0].Length);
            
            mainCamera.gameObject.transform.position = new Vector3(Constants.SIZE_TILE * size + Constants.SIZE_TILE, Constants.SIZE_TILE * size, -Constants.SIZE_TILE);
            mainCamera.gameObject.transform.LookAt(gameObject.GetBoundsWithChildren().center);
        }
    }

    public static class UnityExtensions
    {
        /// <summary>
        /// Get bound area from all child
        /// </summary>
        /// <param name="gameObject">parent object to judge</param>
        /// <returns></returns>
        public static Bounds GetBoundsWithChildren(this GameObject gameObject)
        {
            // The first renderer's bounds are the starting point whether or not it is enabled;
            // after that, only enabled renderers are added. With no renderers, the result is an
            // empty Bounds at the origin.
            var renderers = gameObject.GetComponentsInChildren<Renderer>();
            Bounds bounds = (renderers.Length == 0) ? new Bounds() : renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
            {
                if (renderers[i].enabled)
                {
                    bounds.Encapsulate(renderers[i].bounds);
                }
            }
            return bounds;
        }
 
        /// <summary>
        /// For example, with extents magnitude 5, margin 1 and a 60 degree field of view, sin(30°)
        /// is 0.5, so the distance is 10 and the near clip plane is 5. The camera is moved back
        /// along world -Z from the object's position.
        /// </summary>
        public static void FocusOn(this Camera camera, GameObject focusedObject, float marginPercentage /* From 0 to 1*/)
        {
            Bounds bounds = focusedObject.GetBoundsWithChildren();
            float boundSize = bounds.extents.magnitude;
            float distance = boundSize * marginPercentage / Mathf.Sin(Mathf.Deg2Rad * camera.fieldOfView / 2.0f);
            camera.transform.position = focusedObject.transform.position - Vector3.forward * distance;
            camera.nearClipPlane = distance - boundSize;
        }
}
}
