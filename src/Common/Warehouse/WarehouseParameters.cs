using Common.Scripts;

namespace Common.Warehouse {

    /// <summary>
    /// Warehouse parameters that are read from the configuration file.
    /// </summary>
    public class WarehouseParameters
    {
        /// <summary>
        /// The warehouse layout as a 2D matrix of integers.
        /// </summary>
        public int[][] Matrix { get; set; }
        
        /// <summary>
        /// The number of degrees a robot can turn per time step.
        /// </summary>
        public int Rotation { get; set; }
        
        /// <summary>
        /// The time it takes for a robot to move over one tile.
        /// </summary>
        public int TimeRobotPerTile { get; set; }
        
        /// <summary>
        /// The number of robots in the warehouse.
        /// </summary>
        public int NumberOfRobots { get; set; }
        
        /// <summary>
        /// An array of nodes representing the initial positions of the robots.
        /// </summary>
        public Node[] InitialNodes { get; set; }
        
        /// <summary>
        /// The number of tasks in the warehouse.
        /// </summary>
        public int NumberOfTasks { get; set; }
        
        /// <summary>
        /// Whether tasks are generated randomly or read from a predefined list.
        /// </summary>
        public bool RandomTasks { get; set; }
        
        /// <summary>
        /// The priority that will be taken into account when computing waiting times.
        /// </summary>
        public double PriorityImportance { get; set; }
    }
}
