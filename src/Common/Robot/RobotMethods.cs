/*
 * Shared robot behaviour, written as static helpers so any IRobot can reuse it, with all common
 * state held in the simulation manager. OnActionReceived decodes each discrete action into a new
 * grid node in currentNodes, keyed by GameObject instance ID, and may trigger a pick-up or a
 * delivery. On each fixed step, UpdatePosition glides the transform toward that node, unless the
 * shared collisions flag has been raised by CollisionEvent. A task goes through AssignTask, then
 * PickUp, then Deliver, and the cube colour and a two-part cross on the robot show that progress.
 */
using System.Linq;
using Common.Scripts;
using Common.Warehouse;
using DefaultNamespace;
using UnityEngine;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;

namespace Common.Robot
{
    public static class RobotMethods
    {
        /// <summary>
        /// Needs the manager to already hold a node for this robot's instance ID. The grid row maps
        /// to x and the column to z, and y lifts the scaled cube so its base sits Y_ROBOT_FLOATING
        /// above the floor.
        /// </summary>
        public static void InitializeRobotAtStart(IRobot robot)
        {
            var robotMonoBehaviour = robot.GetMonoBehaviour();
            var transform = robotMonoBehaviour.transform;
            
            transform.localScale = Constants.SIZE_TILE * Constants.SCALE_ROBOT * Vector3.one;
            transform.localPosition = new Vector3(robot.simulationManager.GetCurrentNode(robotMonoBehaviour.gameObject.GetInstanceID()).GridPosition.Row * Constants.SIZE_TILE, 
                                                transform.localScale.y / 2 + Constants.Y_ROBOT_FLOATING,
                                                robot.simulationManager.GetCurrentNode(robotMonoBehaviour.gameObject.GetInstanceID()).GridPosition.Column * Constants.SIZE_TILE);
            transform.eulerAngles = new Vector3(0,robot.simulationManager.GetCurrentNode(robotMonoBehaviour.gameObject.GetInstanceID()).Degrees, 0);

            // A Rigidbody without gravity plus a trigger BoxCollider lets robots raise trigger
            // events on contact without being pushed by physics. The cross starts hidden because
            // no task is picked up yet.
            robotMonoBehaviour.gameObject.AddComponent<Rigidbody>();
            robotMonoBehaviour.gameObject.GetComponent<Rigidbody>().useGravity = false;
            robotMonoBehaviour.gameObject.GetComponent<Rigidbody>().isKinematic = false;
            robotMonoBehaviour.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            
            DeactivateCross(robot);
        }
  
        /// <summary>
        /// Moves at most one fixed step toward the current node. For example, with TimeRobotPerTile
        /// at 1000 ms and fixedDeltaTime at 0.02 s, the robot covers 0.02 of a tile per step, so a
        /// tile takes 50 steps. Rotation turns at parameters.Rotation degrees over that same tile
        /// time.
        /// </summary>
        public static void UpdatePosition(IRobot robot)
        {
            var robotMonoBehaviour = robot.GetMonoBehaviour();
            
            // The flag lives on the shared manager, so one collision freezes every robot that uses
            // this method. Nothing in this class clears it.
            if (!robot.simulationManager.collisions)
            {
                var distanceToTravel = Constants.SIZE_TILE * Time.fixedDeltaTime / (robot.simulationManager.parameters.TimeRobotPerTile / 1000f);
                var rotateToTravel = robot.simulationManager.parameters.Rotation * Time.fixedDeltaTime / (robot.simulationManager.parameters.TimeRobotPerTile / 1000f);
                robotMonoBehaviour.transform.localPosition = Vector3.MoveTowards(
                    robotMonoBehaviour.transform.localPosition , new Vector3(robot.simulationManager.GetCurrentNode(robotMonoBehaviour.gameObject.GetInstanceID()).GridPosition.Row * Constants.SIZE_TILE,
                        robotMonoBehaviour.transform.localPosition.y,
                        robot.simulationManager.GetCurrentNode(robotMonoBehaviour.gameObject.GetInstanceID()).GridPosition.Column * Constants.SIZE_TILE), distanceToTravel);
                robotMonoBehaviour.transform.rotation = Quaternion.RotateTowards(robotMonoBehaviour.transform.rotation, Quaternion.Euler(0, robot.simulationManager.GetCurrentNode(robotMonoBehaviour.gameObject.GetInstanceID()).Degrees, 0), rotateToTravel);
            }
        }
        

        /// <summary>
        /// Adds four values in a fixed order: instance ID, row, column, degrees. The observation
        /// size configured for the agent has to match that count and order.
        /// </summary>
        public static void CollectObservations(IRobot robot, VectorSensor sensor)
        {
            var robotMonoBehaviour = robot.GetMonoBehaviour();
            
            sensor.AddObservation(robotMonoBehaviour.gameObject.GetInstanceID());
            var node = robot.simulationManager.GetCurrentNode(robotMonoBehaviour.gameObject.GetInstanceID());
            sensor.AddObservation(node.GridPosition.Row);
            sensor.AddObservation(node.GridPosition.Column);
            sensor.AddObservation(node.Degrees);
        }

        public static void OnActionReceived(IRobot robot, ActionBuffers actionBuffers, Color defaultColor)
        {
            // Records that the agent has acted at least once. Later calls leave it true.
            if (!robot.simulationManager.firstActionReceived)
            {
                robot.simulationManager.firstActionReceived = true;
            }
 
            // Expected action layout: robot ID, row, column, degrees, pick-up flag, deliver flag.
            // Any array shorter than six values throws here.
            var action = actionBuffers.DiscreteActions.ToArray();
            var robotID = action[0];
            var posRow = action[1];
            var posCol = action[2];
            var degrees = action[3];
            var pickUp = action[4];
            var deliver = action[5];
            
            // The node is stored under the robot ID from the action, which can differ from this
            // robot's own entry. PickUp and Deliver below check this robot's own entry.
            robot.simulationManager.currentNodes[robotID] = new Node(new Position(posRow, posCol), degrees);
            
            // Throws unless this robot's stored position already equals the pick-up cell, so a
            // pick-up flag has to arrive together with that position.
            if (pickUp == 1)
                PickUp(robot);
            if (deliver == 1)
            {
                // Deliver checks the position before the manager drops the task and adds a
                // replacement.
                robot.simulationManager.RemoveTask(Deliver(robot, defaultColor));
                // Runs only after Deliver has succeeded, because a position mismatch throws before
                // RemoveTask is reached.
                robot.simulationManager.AddNewTask();
            }
        }
        
        /// <summary>
        /// Sets a single manager-wide flag rather than per-robot state, which halts movement for
        /// all robots in UpdatePosition.
        /// </summary>
        public static void CollisionEvent(IRobot robot)
        {
            robot.simulationManager.collisions = true;
        }
        
        
        /// <summary>
        /// The task must already be a key in currentTasks, otherwise the colour lookup throws. The
        /// robot's cube takes the task's colour, the same one the endpoints show.
        /// </summary>
        public static void AssignTask(IRobot robot, Task task)
        {
            var robotMonoBehaviour = robot.GetMonoBehaviour();
            robot.assignedTask = task;
            
            robotMonoBehaviour.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).GetComponent<Renderer>().material.color = robot.simulationManager.currentTasks[task];
        }

        /// <summary>
        /// Undoes what AssignTask and ActivateCross did: it clears the assignment, restores the
        /// given default colour and hides the cross.
        /// </summary>
        private static void RemoveTask(IRobot robot, Color defaultColor)
        {
            var robotMonoBehaviour = robot.GetMonoBehaviour();
            
            robot.assignedTask = null;
            robotMonoBehaviour.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).GetComponent<Renderer>().material.color = defaultColor;
            DeactivateCross(robot);
        }

        /// <summary>
        /// Needs an assigned task; if assignedTask is null, reading its PickUp property throws.
        /// Stats record the pick-up at the manager's current timeStep.
        /// </summary>
        public static void PickUp(IRobot robot)
        {
            var robotMonoBehaviour = robot.GetMonoBehaviour();
            
            if (!robot.assignedTask.PickUp.Equals(robot.simulationManager.currentNodes[robotMonoBehaviour.gameObject.GetInstanceID()].GridPosition))
                throw new System.Exception("robot " + robotMonoBehaviour.gameObject.GetInstanceID() + " is at position " +
                                           robot.simulationManager.currentNodes[robotMonoBehaviour.gameObject.GetInstanceID()].GridPosition +
                                           " which is different from pick up location " + robot.assignedTask.PickUp);
            
            ActivateCross(robot, robot.assignedTask);
            robot.simulationManager.stats.TaskPickedUp(robot.assignedTask, robot.simulationManager.timeStep);
        }

        /// <summary>
        /// Checks the delivery cell the same way PickUp checks the pick-up cell, records delivery
        /// stats, then clears the robot's task.
        /// </summary>
        public static Task Deliver(IRobot robot, Color defaultColor)
        {
            var robotMonoBehaviour = robot.GetMonoBehaviour();
            
            if (!robot.assignedTask.Delivery.Equals(robot.simulationManager.currentNodes[robotMonoBehaviour.gameObject.GetInstanceID()].GridPosition))
                throw new System.Exception("robot " + robotMonoBehaviour.gameObject.GetInstanceID() + " is at position: " +
                                           robot.simulationManager.currentNodes[robotMonoBehaviour.gameObject.GetInstanceID()].GridPosition +
                                           " which is different from deliver location " + robot.assignedTask.Delivery);
            
            // Kept in a local because RemoveTask sets assignedTask to null, and the task still has
            // to be returned to the caller.
            var assignedTask = robot.assignedTask;
            robot.simulationManager.stats.TaskDelivered(robot.assignedTask, robot.simulationManager.timeStep);
            RemoveTask(robot, defaultColor);
            
            return assignedTask;
        }
        
        
        /// <summary>
        /// Both cross parts live under the agent cube and are switched together, so they are always
        /// shown or hidden as a pair.
        /// </summary>
        private static void DeactivateCross(IRobot robot)
        {
            var robotMonoBehaviour = robot.GetMonoBehaviour();
            robotMonoBehaviour.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).Find(Constants.ROBOT_CROSS_PART_1).gameObject.SetActive(false);
            robotMonoBehaviour.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).Find(Constants.ROBOT_CROSS_PART_2).gameObject.SetActive(false);
        }

        private static void ActivateCross(IRobot robot, Task assignedTask)
        {
            var robotMonoBehaviour = robot.GetMonoBehaviour();
            
            robotMonoBehaviour.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).Find(Constants.ROBOT_CROSS_PART_1).gameObject.SetActive(true);
            robotMonoBehaviour.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).Find(Constants.ROBOT_CROSS_PART_2).gameObject.SetActive(true);

            // Uses the inverse of the task's colour so the cross stands out against the cube,
            // which carries the task colour itself.
            Color negativeColor = UtilityMethods.GetNegativeColor(robot.simulationManager.currentTasks[assignedTask]);
            //Associate a cross and the inverse of the endpoints color
            robotMonoBehaviour.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).Find(Constants.ROBOT_CROSS_PART_1).GetComponent<Renderer>().material.color = negativeColor;
            robotMonoBehaviour.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).Find(Constants.ROBOT_CROSS_PART_2).GetComponent<Renderer>().material.color = negativeColor;
        }
    }
}
