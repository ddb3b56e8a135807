/*
 * Checks what the scene builds and shows once its first frame has run: the floor tiles and task
 * markers, the camera's framing and FocusOn, and the robots placed on their initial nodes. It also
 * checks the start message on the env channel, the waiting label, and the camera's keyboard and
 * mouse controls. Positions follow the grid with the row on x and the column on z, as the tile and
 * robot asserts show.
 */
using System;
using System.Linq;
using Common.Scripts;
using Common.Warehouse;
using DefaultNamespace;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SceneTests
    {
        /// <summary>
        /// Compares two vectors by the length of their difference, to three decimals, since
        /// rotations leave rounding in each component.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual) => Assert.Equal(0, (expected - actual).magnitude, 3);

        [Fact]
        public void FloorBuildsOneTilePerCellMarksTheTasksAndFramesTheCamera()
        {
            var assets = Sim.Assets("tasks.json", """
                [{"PickUp": {"Row": 1, "Column": 1}, "Delivery": {"Row": 3, "Column": 1}, "ReleaseTime": 7},
                 {"PickUp": {"Row": 3, "Column": 4}, "Delivery": {"Row": 1, "Column": 4}}]
                """);
            var scene = Sim.Play("OfflineCentralized", assets: assets);
            Sim.Frames(1);
            var manager = scene.Manager;
            var matrix = manager.parameters.Matrix;

            // The tiles are all the BoxColliders under an endpoint's parent. There are 30 of them,
            // one per cell of the 5 × 6 matrix.
            var tiles = manager.endPoints[new Position(1, 1)].transform.parent.gameObject.GetComponentsInChildren<BoxCollider>();
            Assert.Equal(30, tiles.Length);
            foreach (var tile in tiles)
            {
                // A tile's world x and z are its row and column, so they index straight into the
                // matrix.
                var code = matrix[(int) tile.transform.position.x][(int) tile.transform.position.z];
                var wall = code == Constants.CODE_WALL;
                // Only wall tiles have an enabled trigger collider, and they stand 1 high against
                // 0.2 for every other tile.
                Assert.True(tile.enabled == wall && tile.isTrigger == wall);
                Assert.Equal(wall ? 1 : 0.2f, tile.transform.localScale.y);
                // Other codes pick their colour by index: white for 0, black for 1, gray for 2.
                // Endpoints take their task's colour and are checked below.
                if (code != Constants.CODE_ENDPOINT)
                    Assert.Equal(new[] {Color.white, Color.black, Color.gray}[code], tile.GetComponent<Renderer>().material.color);
            }

            var color = manager.currentTasks[manager.allTasks[0]];
            var contrast = UtilityMethods.GetNegativeColor(color);
            // The negative colour takes each channel from 1, so red (1,0,0) gives cyan (0,1,1).
            Assert.Equal(new Color(0, 1, 1), UtilityMethods.GetNegativeColor(new Color(1, 0, 0)));
            // The pickup of task 0 has the task colour, hides its cross and shows the release time
            // 7 in the contrasting colour.
            var pickUp = manager.endPoints[new Position(1, 1)].transform;
            Assert.Equal(color, pickUp.GetComponent<Renderer>().material.color);
            Assert.False(pickUp.Find("x1").gameObject.activeSelf);
            Assert.True(pickUp.Find("text").gameObject.activeSelf);
            Assert.Equal("7", pickUp.Find("text").GetComponent<TextMesh>().text);
            Assert.Equal(contrast, pickUp.Find("text").GetComponent<MeshRenderer>().material.color);
            // The delivery shows both crosses and no text. The second task's pickup at (3,4),
            // given no ReleaseTime, shows no text either.
            var delivery = manager.endPoints[new Position(3, 1)].transform;
            Assert.Equal(color, delivery.GetComponent<Renderer>().material.color);
            Assert.True(delivery.Find("x1").gameObject.activeSelf && delivery.Find("x2").gameObject.activeSelf);
            Assert.Equal(contrast, delivery.Find("x2").GetComponent<Renderer>().material.color);
            Assert.False(delivery.Find("text").gameObject.activeSelf);
            Assert.False(manager.endPoints[new Position(3, 4)].transform.Find("text").gameObject.activeSelf);

            // Beyond the longer side of the 5 x 6 grid, looking at the centre of its tiles.
            var camera = scene.Camera.transform;
            Assert.Equal(new Vector3(7, 6, -1), camera.position);
            // The tile centres span rows 0 to 4 and columns 0 to 5, so their middle is (2, 0,
            // 2.5); the camera's forward axis must point at it.
            var toCentre = new Vector3(2, 0, 2.5f) - camera.position;
            Near(toCentre / toCentre.magnitude, camera.rotation * Vector3.forward);
        }

        [Fact]
        public void FocusOnBacksTheCameraOffUntilTheFloorFits()
        {
            var scene = Sim.Play("OfflineCentralized");
            Sim.Frames(1);

            scene.Camera.FocusOn(scene.Manager.endPoints[new Position(1, 1)].transform.parent.gameObject, 1);

            // The tiles' box has extents (2.5, 0.5, 3); sin(60 / 2 degrees) is 0.5.
            var radius = MathF.Sqrt(2.5f * 2.5f + 0.5f * 0.5f + 3 * 3);
            Near(new Vector3(0, 0, -2 * radius), scene.Camera.transform.position);
            Assert.Equal(radius, scene.Camera.nearClipPlane, 3);
        }

        [Fact]
        public void EachInitialNodeGetsAPlacedRobotWithATriggerBody()
        {
            var assets = Sim.Assets("warehouse.json", """
                {"InitialNodes": [{"GridPosition": {"Row": 2, "Column": 1}, "Degrees": 0}, {"GridPosition": {"Row": 2, "Column": 4}, "Degrees": 90}]}
                """);
            var manager = Sim.Play("OnlineDecentralized", assets: assets).Manager;
            Sim.Frames(1);

            var robots = manager.robotGameObjects.Values.ToArray();
            Assert.Equal(2, robots.Length);
            // Row 2 with columns 1 and 4 becomes x 2 with z 1 and z 4, and the robots' centres sit
            // 0.445 up.
            Near(new Vector3(2, 0.445f, 1), robots[0].transform.position);
            Near(new Vector3(2, 0.445f, 4), robots[1].transform.position);
            Assert.Equal(90, robots[1].transform.eulerAngles.y, 3);
            foreach (var robot in robots)
            {
                Assert.Equal(0.49f, robot.transform.localScale.x, 5);
                Assert.False(robot.GetComponent<Rigidbody>().useGravity || robot.GetComponent<Rigidbody>().isKinematic);
                Assert.True(robot.GetComponent<BoxCollider>().isTrigger);
                var body = robot.transform.Find("Agent").Find("AgentCube_Blue");
                Assert.False(body.Find("x1").gameObject.activeSelf || body.Find("x2").gameObject.activeSelf);
            }
        }

        [Fact]
        public void StartMessageDescribesTheWarehouseOnTheEnvChannel()
        {
            var manager = Sim.Play("OnlineCentralized", "[]").Manager;
            Sim.Frames(1);

            const string prefix = "env channel: ";
            // Single picks the one console line with the env-channel prefix, and fails if the
            // start message appeared zero times or several times. The rest of that line is parsed
            // as JSON.
            var start = JObject.Parse(Sim.Output.ToString().Split('\n').Single(l => l.StartsWith(prefix))[prefix.Length..]);
            Assert.Equal(manager.parameters.Matrix, start["Matrix"]!.ToObject<int[][]>());
            Assert.Equal(90, (int) start["Rotation"]);
            Assert.Equal(6, (int) start["ACTION_SIZE"]);
            Assert.Equal(4, (int) start["OBSERVATION_SIZE"]);
            Assert.Equal(2, (int) start["NumberOfRobots"]);
            Assert.Equal(4, (int) start["InitialNodes"]![1]!["GridPosition"]!["Column"]);
            // The tasks are listed under Keys; their pickup rows, 1 and 3, are checked in order.
            Assert.Equal(new[] {1, 3}, start["Keys"]!.Select(task => (int) task["PickUp"]!["Row"]));
            Assert.Equal(2, (int) start["NumberOfTasks"]);
            Assert.Equal(manager.robotGameObjects.Keys, start["RobotIDs"]!.ToObject<int[]>());
            Assert.False((bool) start["RandomTasks"]);
            Assert.Equal(0.5, (double) start["PriorityImportance"]);
        }

        [Fact]
        public void WaitingLabelShowsUntilTheFirstAction()
        {
            var scene = Sim.Play("OfflineDecentralized", "[{}]");
            // With one empty round scripted, a full interval passes before the first request, and
            // meanwhile the label shows its waiting text.
            Sim.Frames(Sim.Interval);
            Assert.True(scene.Label.enabled);
            Assert.Equal("WAITING FOR ACTIONS ALGORITHM", scene.Label.text);

            Sim.Rounds(1);

            // The first answered round hides the label, even though that round carries no action.
            Assert.False(scene.Label.enabled);
        }

        [Fact]
        public void CameraMovesWithHeldKeysAndTurnsWithTheRightMouseButton()
        {
            var scene = Sim.Play("OnlineCentralized", """[{"Keys": ["W", "E"]}, {"Mouse": [0.5, -0.5]}]""");
            var camera = scene.Camera.transform;
            // W and E are held during round 1, and start is read once that round has been
            // answered.
            Sim.Rounds(1);
            var start = camera.position;

            // Ten frames of 0.02 s at 10 units a second give 2 units along forward and 2 along up.
            Sim.Frames(10);

            // 10 units a second along its own forward and up axes.
            Near(start + camera.rotation * new Vector3(0, 2, 2), camera.position);
            // Round 2 holds no keys, so the camera stays put. Its mouse values (0.5, -0.5) turn it
            // over ten frames by -15 degrees of pitch and +15 of yaw.
            Sim.Rounds(2);
            var (at, turn) = (camera.position, camera.eulerAngles);
            Sim.Frames(10);
            Assert.Equal(at, camera.position);
            Near(turn + new Vector3(-15, 15, 0), camera.eulerAngles);
        }
    }
}
