using System;
using Common.SimulationManager;
using Unity.MLAgents.SideChannels;
using Newtonsoft.Json;
using DefaultNamespace;

namespace Common.SideChannels
{
    /// <summary>
    /// A side channel used to send task information from the simulation manager
    /// to the python model and receive task assignments from the python model.
    /// </summary>
    public class TaskSideChannel : SideChannel
    {
        public ISimulationManager SimulationManager;

        public TaskSideChannel()
        {
            // Must match the model side's channel id for task messages.
            ChannelId = new Guid(Constants.TASK_SIDE_CHANNEL_ID);
        }

        /// <summary>
        /// A callback invoked when a message was received.
        /// </summary>
        /// <param name="msg">The incoming message.</param>
        protected override void OnMessageReceived(IncomingMessage msg)
        {
            // A message that deserializes to null is ignored; malformed JSON throws from the
            // deserializer.
            var taskAssignment = JsonConvert.DeserializeObject<TaskAssignment>(msg.ReadString());

            if (taskAssignment != null)
                SimulationManager.AssignTask(taskAssignment.TaskId, taskAssignment.InstanceId);
        }

        /// <summary>
        /// Sends the given message to the python model. 
        /// </summary>
        /// <param name="message">The message to be sent.</param>
        public void SendEnv(string message)
        {
            using (var msgOut = new OutgoingMessage())
            {
                msgOut.WriteString(message);
                QueueMessageToSend(msgOut);
            }
        }

        /// <summary>
        /// A wrapper class for a task assignment received from the python model.
        /// </summary>
        private class TaskAssignment
        {
            public int TaskId;
            public int InstanceId;
        }
    }
}
