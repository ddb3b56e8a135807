// Stand-in for the ML-Agents package (Unity.MLAgents.SideChannels): channels keyed by id, whose
// queued messages go to the trainer at the next academy step and whose incoming messages are
// routed to them by id. A string is written as its UTF-8 byte count and bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Unity.MLAgents.SideChannels
{
    public abstract class SideChannel
    {
        internal readonly List<byte[]> queued = new();

        public Guid ChannelId { get; protected set; }

        protected abstract void OnMessageReceived(IncomingMessage msg);

        /// <summary>Queues a copy of the message's data, so the message may be disposed after.</summary>
        protected void QueueMessageToSend(OutgoingMessage msg) => queued.Add(msg.ToByteArray());

        internal void Receive(byte[] data)
        {
            using var message = new IncomingMessage(data);
            OnMessageReceived(message);
        }
    }

    public static class SideChannelManager
    {
        private static readonly Dictionary<Guid, SideChannel> channels = new();

        public static void RegisterSideChannel(SideChannel sideChannel) => channels[sideChannel.ChannelId] = sideChannel;

        internal static void UnregisterAll() => channels.Clear();

        internal static List<(Guid, byte[])> TakeQueuedMessages()
        {
            var messages = channels.Values.SelectMany(c => c.queued.Select(data => (c.ChannelId, data))).ToList();
            foreach (var channel in channels.Values) channel.queued.Clear();
            return messages;
        }

        internal static void Deliver(Guid channelId, byte[] data)
        {
            if (channels.TryGetValue(channelId, out var channel)) channel.Receive(data);
        }
    }

    public class OutgoingMessage : IDisposable
    {
        private readonly MemoryStream stream = new();

        public void WriteString(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);
            stream.Write(BitConverter.GetBytes(bytes.Length));
            stream.Write(bytes);
        }

        public byte[] ToByteArray() => stream.ToArray();

        public void Dispose() => stream.Dispose();
    }

    public class IncomingMessage : IDisposable
    {
        private readonly BinaryReader reader;

        public IncomingMessage(byte[] data)
        {
            reader = new BinaryReader(new MemoryStream(data));
        }

        public string ReadString() => Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));

        public void Dispose() => reader.Dispose();
    }
}
