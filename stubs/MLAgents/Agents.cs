// Stand-in for the ML-Agents package (Unity.MLAgents): agents, the academy step that hands
// observations and side-channel messages to a connected trainer and its actions back, and the
// behaviour parameters that size those actions.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.SideChannels;
using UnityEngine;

namespace Unity.MLAgents
{
    /// <summary>What a trainer does at an academy step.</summary>
    public interface ICommunicator
    {
        /// <summary>
        /// Takes the queued side-channel messages and the observations of each agent that asked
        /// for a decision; adds the trainer's messages to replies and returns one row of discrete
        /// actions per agent.
        /// </summary>
        List<int[]> Exchange(List<(Guid, byte[])> messages, List<float[]> observations, List<(Guid, byte[])> replies);
    }

    public class Academy : IDisposable
    {
        private static Academy instance;
        private readonly List<Agent> waiting = new();

        private Academy()
        {
            Engine.BeforeFixedUpdate += EnvironmentStep;
        }

        public static Academy Instance => instance ??= new Academy();
        public static bool IsInitialized => instance != null;

        /// <summary>The connected trainer, or null.</summary>
        public ICommunicator Communicator { get; set; }
        public bool IsCommunicatorOn => Communicator != null;

        internal void RequestDecision(Agent agent)
        {
            if (!waiting.Contains(agent)) waiting.Add(agent);
        }

        private void EnvironmentStep()
        {
            var agents = waiting.ToList();
            waiting.Clear();
            if (!IsCommunicatorOn) return;
            var messages = SideChannelManager.TakeQueuedMessages();
            if (agents.Count == 0 && messages.Count == 0) return;

            var observations = agents.Select(agent =>
            {
                var sensor = new VectorSensor();
                agent.CollectObservations(sensor);
                return sensor.observations.ToArray();
            }).ToList();
            var replies = new List<(Guid, byte[])>();
            var actions = Communicator.Exchange(messages, observations, replies);
            foreach (var (channelId, message) in replies) SideChannelManager.Deliver(channelId, message);
            for (var i = 0; i < agents.Count; i++)
            {
                // The buffer has as many discrete actions as the agent's action spec.
                var size = agents[i].GetComponent<BehaviorParameters>().BrainParameters.ActionSpec.NumDiscreteActions;
                var row = actions[i].Concat(Enumerable.Repeat(0, size)).Take(size).ToArray();
                agents[i].OnActionReceived(new ActionBuffers(row));
            }
        }

        public void Dispose()
        {
            Engine.BeforeFixedUpdate -= EnvironmentStep;
            SideChannelManager.UnregisterAll();
            instance = null;
        }
    }

    public class Agent : MonoBehaviour
    {
        /// <summary>The agent is asked for observations and given actions at the next academy step.</summary>
        public void RequestDecision() => Academy.Instance.RequestDecision(this);

        public virtual void CollectObservations(VectorSensor sensor)
        {
        }

        public virtual void OnActionReceived(ActionBuffers actionBuffers)
        {
        }
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        internal readonly List<float> observations = new();

        public void AddObservation(float observation) => observations.Add(observation);
    }
}

namespace Unity.MLAgents.Actuators
{
    public readonly struct ActionBuffers
    {
        public ActionBuffers(int[] discreteActions)
        {
            DiscreteActions = discreteActions;
        }

        public int[] DiscreteActions { get; }
    }

    public struct ActionSpec
    {
        public int[] BranchSizes;

        public int NumDiscreteActions => BranchSizes?.Length ?? 0;

        public static ActionSpec MakeDiscrete(params int[] branchSizes) => new() {BranchSizes = branchSizes};
    }
}

namespace Unity.MLAgents.Policies
{
    public class BehaviorParameters : MonoBehaviour
    {
        public BrainParameters BrainParameters = new();
    }

    [Serializable]
    public class BrainParameters
    {
        public int VectorObservationSize = 1;
        public ActionSpec ActionSpec;
    }
}
