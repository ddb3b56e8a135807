using System;
using System.Reflection;
using Common.Scripts;
using Common.SimulationManager;
using DefaultNamespace;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Does the scene's part: builds the prefabs and the scene objects of a mode's manager and robot
    /// classes, sets their [SerializeField] fields as the scene would, connects the trainer and
    /// starts play.
    /// </summary>
    public class WarehouseScene
    {
        public static readonly Color IdleColor = new(0.1f, 0.3f, 0.9f);

        public readonly ISimulationManager Manager;
        public readonly Text Label;
        public readonly Camera Camera;

        /// <param name="mode">OfflineCentralized, OfflineDecentralized, OnlineCentralized or OnlineDecentralized.</param>
        /// <param name="streamingAssets">The folder that holds InputOutput.txt.</param>
        /// <param name="trainer">The trainer to connect, or null for none.</param>
        public WarehouseScene(string mode, string streamingAssets, ICommunicator trainer)
        {
            if (Academy.IsInitialized) Academy.Instance.Dispose();
            Engine.Reset();
            Application.streamingAssetsPath = streamingAssets;
            var managerType = typeof(ISimulationManager).Assembly.GetType("SimulationManager" + mode) ??
                              throw new ArgumentException("unknown mode " + mode);
            var robotType = typeof(ISimulationManager).Assembly.GetType("Robot" + mode);

            var managerObject = new GameObject("SimulationManager");
            if (typeof(Agent).IsAssignableFrom(managerType)) managerObject.AddComponent<BehaviorParameters>();
            var manager = managerObject.AddComponent(managerType);
            Set(manager, "robotPrefab", RobotPrefab(robotType));

            var cameraObject = new GameObject("Main Camera");
            Camera = cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<CameraMoveScript>();

            var floor = new GameObject("Floor").AddComponent<Floor>();
            var tile = new GameObject("Tile");
            tile.AddComponent<MeshRenderer>();
            tile.AddComponent<BoxCollider>();
            Engine.MakePrefab(tile);
            Set(floor, "tileWallPrefab", tile);
            Set(floor, "endPointPrefab", EndPointPrefab());
            Set(floor, "mainCamera", Camera);
            Set(floor, "SimulationController", manager);

            var canvasText = new GameObject("Text");
            Label = canvasText.AddComponent<Text>();
            Set(canvasText.AddComponent<CanvasScript>(), "SimulationController", manager);

            Manager = (ISimulationManager) manager;
            Academy.Instance.Communicator = trainer;
            Engine.Play();
        }

        private static GameObject RobotPrefab(Type robotType)
        {
            var robot = new GameObject("Robot");
            if (typeof(Agent).IsAssignableFrom(robotType))
            {
                var brain = robot.AddComponent<BehaviorParameters>().BrainParameters;
                brain.VectorObservationSize = Constants.OBSERVATION_SIZE;
                brain.ActionSpec = ActionSpec.MakeDiscrete(new int[Constants.ACTION_SIZE]);
            }
            Set(robot.AddComponent(robotType), "idleColor", new Material {color = IdleColor});
            var body = Child(Child(robot, Constants.ROBOT_AGENT), Constants.ROBOT_AGENTCUBE_BLUE);
            body.AddComponent<MeshRenderer>().material.color = IdleColor;
            Child(body, Constants.ROBOT_CROSS_PART_1).AddComponent<MeshRenderer>();
            Child(body, Constants.ROBOT_CROSS_PART_2).AddComponent<MeshRenderer>();
            Engine.MakePrefab(robot);
            return robot;
        }

        private static GameObject EndPointPrefab()
        {
            var endPoint = new GameObject("EndPoint");
            endPoint.AddComponent<MeshRenderer>();
            endPoint.AddComponent<BoxCollider>();
            endPoint.AddComponent<EndPoint>();
            Child(endPoint, Constants.ENDPOINT_CROSS_PART_1).AddComponent<MeshRenderer>();
            Child(endPoint, Constants.ENDPOINT_CROSS_PART_2).AddComponent<MeshRenderer>();
            var text = Child(endPoint, Constants.ENDPOINT_TEXT);
            text.AddComponent<TextMesh>();
            text.AddComponent<MeshRenderer>();
            Engine.MakePrefab(endPoint);
            return endPoint;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!
                .SetValue(target, value);
    }
}
