// Stand-in for the Python decision-making model: a trainer that plays a JSON script of decision
// rounds, one round for each academy step at which agents ask for decisions. A round is
// {"Assign":[[taskId, robot]], "Move":[[robot, row, column, degrees, pickUp, deliver]],
//  "Keys":["W"], "Mouse":[x, y]}, robot being the index in RobotIDs of the start message.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.MLAgents;
using Unity.MLAgents.SideChannels;
using UnityEngine;

namespace Trainer
{
    public class ScriptedTrainer : ICommunicator
    {
        // The ids that the model registers its channels under.
        private static readonly Guid EnvChannelId = new("621f0a70-4f87-11ea-a6bf-784f4387d1f7");
        private static readonly Guid TaskChannelId = new("c11ab982-82b8-4194-b387-3bd0fe9ebdc7");

        private readonly JArray rounds;
        private int[] robotIds = Array.Empty<int>();

        public ScriptedTrainer(string script)
        {
            rounds = JArray.Parse(script);
        }

        public int RoundsPlayed { get; private set; }
        public bool Finished => RoundsPlayed >= rounds.Count;

        /// <summary>
        /// Prints each message; sends the round's assignments on the task channel, holds its keys,
        /// and gives each observed robot its row, or its observed node when the round has none.
        /// After the last round every robot keeps its node.
        /// </summary>
        public List<int[]> Exchange(List<(Guid, byte[])> messages, List<float[]> observations, List<(Guid, byte[])> replies)
        {
            foreach (var (channelId, data) in messages)
            {
                var text = new IncomingMessage(data).ReadString();
                Console.WriteLine((channelId == EnvChannelId ? "env channel: " : "task channel: ") + text);
                if (channelId == EnvChannelId) robotIds = JObject.Parse(text)["RobotIDs"]!.ToObject<int[]>();
            }
            if (observations.Count == 0) return new List<int[]>();

            var round = Finished ? new JObject() : (JObject) rounds[RoundsPlayed++];
            foreach (var assignment in round["Assign"] ?? new JArray())
            {
                using var message = new OutgoingMessage();
                message.WriteString(JsonConvert.SerializeObject(new
                    {TaskId = (int) assignment[0], InstanceId = robotIds[(int) assignment[1]]}));
                replies.Add((TaskChannelId, message.ToByteArray()));
            }
            Input.held.Clear();
            foreach (var key in round["Keys"] ?? new JArray()) Input.held.Add(Enum.Parse<KeyCode>((string) key));
            var mouse = round["Mouse"]?.ToObject<float[]>();
            Input.rightButton = mouse != null;
            (Input.mouseX, Input.mouseY) = mouse != null ? (mouse[0], mouse[1]) : (0, 0);

            var moves = (round["Move"] ?? new JArray()).ToDictionary(move => robotIds[(int) move[0]], move => move.ToObject<int[]>());
            return observations.Select(observation => Enumerable.Range(0, observation.Length / 4).SelectMany(block =>
            {
                var node = observation.Skip(4 * block).Take(4).Select(value => (int) value).ToArray();
                return moves.TryGetValue(node[0], out var move)
                    ? new[] {node[0], move[1], move[2], move[3], move[4], move[5]}
                    : new[] {node[0], node[1], node[2], node[3], 0, 0};
            }).ToArray()).ToList();
        }
    }
}
