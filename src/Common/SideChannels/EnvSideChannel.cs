using System;
using DefaultNamespace;
using Unity.MLAgents.SideChannels;

namespace Common.SideChannels {

    /// <summary>
    /// A side channel used to send environment information from the simulation manager
    /// to the python model.
    /// </summary>
    public class EnvSideChannel : SideChannel {
        
        public EnvSideChannel() {
            // The id must match the id used on the model side, or messages will not be routed.
            ChannelId = new Guid(Constants.ENV_SIDE_CHANNEL_ID);
        }
        
        //this method is empty, not used
        protected override void OnMessageReceived(IncomingMessage msg) {
        }
        
        /// <summary>
        /// Sends the given message to the python model. 
        /// </summary>
        /// <param name="message">The message to be sent.</param>
        public void SendEnv(string message) {
            // Disposing the message after queueing relies on the queue keeping its own copy of the
            // message data.
            using (var msgOut = new OutgoingMessage()) {
                msgOut.WriteString(message);
                QueueMessageToSend(msgOut);
            }
        }
    }
}
