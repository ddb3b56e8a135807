/*
 * Shared helpers for the tests. Each Play builds a fresh temp copy of the shipped input files,
 * starts a WarehouseScene on it with a ScriptedTrainer, and returns the scene. The engine is then
 * stepped by frames, or until a number of rounds has been answered. Trainer and Output are static
 * and replaced on every Play.
 */
using System;
using System.IO;
using Example;
using Newtonsoft.Json.Linq;
using Trainer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Plays the example's scene on a copy of the shipped StreamingAssets.</summary>
    public static class Sim
    {
        /// <summary>Frames between decisions: TimeRobotPerTile 500 / 20.</summary>
        public const int Interval = 25;

        public static ScriptedTrainer Trainer;
        public static StringWriter Output;

        public static string Shipped(string file) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file));

        /// <summary>A copy of the shipped files; a JSON object for warehouse.json is merged into it.</summary>
        public static string Assets(string file = null, string content = null)
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            foreach (var name in new[] {"InputOutput.txt", "warehouse.json", "tasks.json"})
                File.WriteAllText(Path.Combine(folder, name), Shipped(name));
            // Merging with arrays replaced lets a case swap Matrix or InitialNodes whole while the
            // other keys keep their shipped values. Content that does not start with { is written
            // as given.
            if (file == "warehouse.json" && content!.StartsWith("{"))
            {
                var config = JObject.Parse(Shipped(file));
                config.Merge(JObject.Parse(content), new JsonMergeSettings {MergeArrayHandling = MergeArrayHandling.Replace});
                content = config.ToString();
            }
            if (file != null) File.WriteAllText(Path.Combine(folder, file), content);
            return folder;
        }

        public static WarehouseScene Play(string mode, string script = null, string assets = null)
        {
            Console.SetOut(Output = new StringWriter());
            // No script means no trainer, so the scene never gets actions.
            Trainer = script == null ? null : new ScriptedTrainer(script);
            return new WarehouseScene(mode, assets ?? Assets(), Trainer);
        }

        public static void Frames(int count)
        {
            for (var i = 0; i < count; i++) Engine.Frame();
        }

        /// <summary>Plays until the trainer has answered this many rounds.</summary>
        public static void Rounds(int count)
        {
            for (var frame = 0; Trainer.RoundsPlayed < count; frame++)
            {
                // Fails after 250 frames, ten intervals, instead of looping forever when no round
                // is requested.
                Assert.True(frame < 10 * Interval, "no decision was requested");
                Engine.Frame();
            }
        }
    }
}
