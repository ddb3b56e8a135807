/*
 * Loads a warehouse config from JSON and throws as soon as any of a fixed series of checks fails.
 * The constructor deserializes into WarehouseParameters, then checks the grid, the rotation step,
 * the robot count, each robot's start node, the task count (online only) and the priority weight.
 * The checks share the endpoint counter that CheckMatrix fills, so CheckMatrix must run before
 * CheckNumberOfTasks. CheckNumberOfRobots runs before CheckValidityNodes so that indexing
 * InitialNodes by robot number stays inside the array. A valid file constructs without throwing
 * and leaves the result in Parameters.
 */
using System;
using System.IO;
using DefaultNamespace;
using Newtonsoft.Json;

namespace Common.Warehouse
{
    public class ReadConfig
    {
        public WarehouseParameters Parameters { get; }
        
        /// <summary>
        /// Count of endpoint cells; only CheckMatrix increments it, so it stays 0 until that has
        /// run.
        /// </summary>
        int numberOfEndpoints = 0;

        //Reads config file at @pathToFile
        public ReadConfig(string pathToFile, bool isOnline)
        {
            var json = File.ReadAllText(pathToFile);
            Parameters = JsonConvert.DeserializeObject<WarehouseParameters>(json);
            // DeserializeObject yields null for empty input or the JSON literal null; rejecting it
            // here keeps the checks below from failing on a null reference.
            if (Parameters == null)
            {
                throw new JsonException("Could not deserialize warehouse config at " + pathToFile);
            }

            CheckMatrix();
            CheckRotation();
            CheckNumberOfRobots();
            CheckValidityNodes();
            if (isOnline)
            {
                CheckNumberOfTasks();
            }
            CheckPriority();
        }

        //Makes sure rotation is valid
        void CheckRotation()
        {
            // Rotation must divide 90 exactly: 30 gives 90 % 30 = 0 and passes, 40 gives 10 and
            // throws.
            if (90 % Parameters.Rotation != 0)
            {
                throw new ArgumentException("Invalid rotation in config file");
            }
        }

        
        void CheckNumberOfRobots()
        {
            if (Parameters.NumberOfRobots != Parameters.InitialNodes.Length)
            {
                throw new ArgumentException("Invalid number of robots in config file");
            }
        }

        void CheckValidityNodes()
        {
            for (int i = 0; i < Parameters.NumberOfRobots; i++)
            {
                var node = Parameters.InitialNodes[i];
                // A robot must start on a parking cell, facing a multiple of Rotation: 180 with
                // Rotation 90 passes, 45 fails.
                if (Parameters.Matrix[node.GridPosition.Row][node.GridPosition.Column] != Constants.CODE_PARKING || IsInvalidNodeRotation(node.Degrees))
                {
                    throw new ArgumentException("Invalid initial node in config file: " + node);
                }
            }
        }

        void CheckMatrix()
        {
            int rows = Parameters.Matrix.Length;
            if (rows == 0)
            {
                throw new ArgumentException("Matrix has length 0");
            }
            int columns = (Parameters.Matrix[0].Length);
            // Every row must match row 0 in length, and every cell must hold one of the four
            // accepted codes.
            for (int row = 0; row < rows; row++)
            {
                if (Parameters.Matrix[row].Length != columns)
                {
                    throw new ArgumentException("Matrix has incorrect shape");
                }
                else
                {
                    for (int column = 0; column < columns; column++)
                    {
                        if (IsInvalidCode(Parameters.Matrix[row][column]))
                        {
                            throw new ArgumentException("Matrix contains unaccepted value at position (" + row + "," + column + ")");
                        }
                        if (Parameters.Matrix[row][column] == Constants.CODE_ENDPOINT)
                        {
                            numberOfEndpoints++;
                        }
                    }
                }
            }
        }

        bool IsInvalidNodeRotation(int rotation)
        {
            return rotation % Parameters.Rotation != 0;
        }

        bool IsInvalidCode(int code)
        {
            return code != Constants.CODE_WALL
                && code != Constants.CODE_TILE
                && code != Constants.CODE_PARKING
                && code != Constants.CODE_ENDPOINT;
        }

        void CheckNumberOfTasks()
        {
            if (numberOfEndpoints == 0)
            {
                throw new ArgumentException("There are no endpoints. Did you run Checkmatrix()?");
            }
            // Integer division: 5 endpoints allow at most 5/2 = 2 tasks, and 1 endpoint allows
            // none.
            if (Parameters.NumberOfTasks > numberOfEndpoints/2)
            {
                throw new ArgumentException("Invalid number of tasks, not enough endpoints");
            }
        }

        void CheckPriority()
        {
            // Both bounds are inclusive, so 0 and 1 are accepted.
            if (Parameters.PriorityImportance < 0 || Parameters.PriorityImportance > 1f)
            {
                throw new ArgumentException("Invalid PriorityImportance, must be between 0 and 1.");
            }
        }
    }
}
