/*
 * Loads a JSON array of tasks, numbers them by array position and checks each one against the
 * warehouse grid. Pickup and delivery must both sit on the given endpoint code. A nonzero release
 * time is rejected unless release times are allowed, and priority must be one of the three
 * priority constants. The first task that fails throws ArgumentException.
 */
using System;
using System.IO;
using Common.Scripts;
using DefaultNamespace;
using Newtonsoft.Json;

namespace Common.Warehouse
{
    public class ReadTasks
    {
        public Task[] ListOfTasks;
        private int[][] Matrix;
        private int EndPointCode;
        private bool ReleaseTimeAllowed;

        public ReadTasks(string pathToFile, int[][] matrix, int endPointCode, bool releaseTimeAllowed)
        {
            Matrix = matrix;
            var json = File.ReadAllText(pathToFile);

            ListOfTasks = JsonConvert.DeserializeObject<Task[]>(json);
            SetTaskIDs(); //This makes sure that the first tasks has 0 and the continues with 1, 2, ...
            // Both fields must be set before CheckInput, which reads them.
            EndPointCode = endPointCode;
            ReleaseTimeAllowed = releaseTimeAllowed;
            CheckInput();
        }

        void CheckInput()
        {
            foreach (var task in ListOfTasks)
            {
                // A position outside the grid throws IndexOutOfRangeException from the jagged
                // array access rather than the ArgumentException below.
                if (Matrix[task.PickUp.Row][task.PickUp.Column] != EndPointCode)
                {
                    throw new ArgumentException("Invalid task pickup " + task.PickUp);
                }
                if (Matrix[task.Delivery.Row][task.Delivery.Column] != EndPointCode)
                {
                    throw new ArgumentException("Invalid task deliver " + task.Delivery);
                }
                if (!ReleaseTimeAllowed && task.ReleaseTime != 0)
                {
                    throw new ArgumentException("Releasetime task cannot be equal to zero " + task.PickUp + " " + task.Delivery);
                }

                if (task.Priority != Constants.PRIORITY_LOW &&
                    task.Priority != Constants.PRIORITY_MEDIUM &&
                    task.Priority != Constants.PRIORITY_HIGH)
                {
                    throw new ArgumentException("Invalid priority for task" + task.PickUp + " " + task.Delivery + " " + task.Priority);
                }
            }
        }

        void SetTaskIDs()
        {
            // IDs equal array indices and overwrite any TaskId given in the JSON, so three tasks
            // get 0, 1 and 2.
            for (int i = 0; i < ListOfTasks.Length; i++)
            {
                ListOfTasks[i].TaskId = i;
            }
        }
    }
}
