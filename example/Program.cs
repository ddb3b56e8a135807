// The start: plays one mode's scene, with the scripted trainer when a script is given, and prints
// what the screen shows after each decision round and at the end.
// dotnet run --project example -- <Mode> <StreamingAssets folder> [script]
using System;
using System.IO;
using DefaultNamespace;
using Example;
using Trainer;
using UnityEngine;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <Mode> <StreamingAssets folder> [script]");
    return 1;
}

var trainer = args.Length > 2 ? new ScriptedTrainer(File.ReadAllText(args[2])) : null;
var scene = new WarehouseScene(args[0], Path.GetFullPath(args[1]), trainer);
var manager = scene.Manager;
var decisionInterval = manager.parameters.TimeRobotPerTile / 20;
var roundsShown = 0;
var framesAfterScript = 0;
Engine.Frame();
Show("at the start");
while (!manager.simulationDone && framesAfterScript <= 2 * decisionInterval)
{
    Engine.Frame();
    if (trainer != null && trainer.RoundsPlayed > roundsShown)
    {
        roundsShown = trainer.RoundsPlayed;
        Show("after round " + roundsShown);
    }
    if (trainer == null || trainer.Finished || manager.collisions) framesAfterScript++;
}

Show("at the end");
if (manager.simulationDone) Console.WriteLine("statistics:\n" + File.ReadAllText(manager.statsPath));
return 0;

void Show(string when)
{
    Console.WriteLine($"{when} (time step {manager.timeStep}):");
    foreach (var robot in manager.robotGameObjects.Values)
    {
        var body = robot.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE);
        var cross = body.Find(Constants.ROBOT_CROSS_PART_1);
        Console.WriteLine($"  robot {robot.GetInstanceID()} at {robot.transform.position} heading {robot.transform.eulerAngles.y:F0}" +
                          $" body {body.GetComponent<Renderer>().material.color}" +
                          (cross.gameObject.activeSelf ? $" cross {cross.GetComponent<Renderer>().material.color}" : ""));
    }
    foreach (var (cell, endPoint) in manager.endPoints)
    {
        var color = endPoint.GetComponent<Renderer>().material.color;
        if (color.Equals(Constants.COLOR_ENDPOINT)) continue;
        var cross = endPoint.transform.Find(Constants.ENDPOINT_CROSS_PART_1);
        var text = endPoint.transform.Find(Constants.ENDPOINT_TEXT);
        Console.WriteLine($"  endpoint {cell} {color}" +
                          (cross.gameObject.activeSelf ? $" cross {cross.GetComponent<Renderer>().material.color}" : "") +
                          (text.gameObject.activeSelf ? " text " + text.GetComponent<TextMesh>().text : ""));
    }
    Console.WriteLine("  label: " + (scene.Label.enabled ? scene.Label.text : "(hidden)"));
    foreach (var label in GUI.labels) Console.WriteLine("  GUI: " + label);
    Console.WriteLine($"  camera at {scene.Camera.transform.position} turned {scene.Camera.transform.eulerAngles}");
}
