/*
 * Transport job from a pick-up cell to a delivery cell, loadable from JSON through Newtonsoft.
 * Identity depends only on TaskId: tasks with the same endpoints but different IDs are unequal,
 * and tasks sharing an ID are equal.
 */
using System;
using System.ComponentModel;
using DefaultNamespace;
using Newtonsoft.Json;

namespace Common.Scripts
{
    public class Task
    {
        public Position PickUp { get; set; }
        public Position Delivery { get; set; }
        
        /// <summary>
        /// Populate fills in 0 when the JSON omits ReleaseTime, and Priority below likewise gets 1.
        /// </summary>
        [DefaultValue(0)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int ReleaseTime { get; set; }
        
        [DefaultValue(1)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int Priority { get; set; }
        
        /// <summary>
        /// The constructor does not set this, so it stays 0 until assigned. Because Equals and
        /// GetHashCode use it, it has to be set before the task is used as a dictionary key.
        /// </summary>
        public int TaskId { get; set; } //The id is the position of the task in the list of all tasks

        public Task(Position pickUp, Position delivery, int releaseTime, int priority)
        {
            PickUp = pickUp;
            Delivery = delivery;
            ReleaseTime = releaseTime;
            Priority = priority;
        }

        /// <summary>
        /// checks if this endpoint (position) is an endpoint of this task
        /// </summary>
        /// <param name="pos"></param>
        public bool HasEndPoint(Position pos)
        {
            return (pos.Equals(PickUp) || pos.Equals(Delivery));
        }

        protected bool Equals(Task other)
        {
            return TaskId == other.TaskId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Task) obj);
        }

        public override int GetHashCode()
        {
            return TaskId;
        }
    }
}
