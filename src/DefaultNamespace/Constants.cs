/*
 * Table of fixed values shared by the config loader, task reader and simulation. It holds the grid
 * cell codes, task priority levels, colours and sizes for drawing, camera speeds, strings for drag
 * and drop, and the side channel identifiers. They are static readonly fields rather than const,
 * which also lets the Color values be built with constructors.
 */
using UnityEngine;

namespace DefaultNamespace
{
    public static class Constants
    {
        //RL
        public static readonly int OBSERVATION_SIZE = 4;
        public static readonly int ACTION_SIZE = 6;

        //Warehouse 
        //Colors
        public static readonly Color COLOR_WALL = Color.black;
        public static readonly Color COLOR_TILE = Color.white;
        /// <summary>
        /// Half red, half green, full blue: a light blue that stands apart from the black, white
        /// and gray of the other cell colours.
        /// </summary>
        public static readonly Color COLOR_ENDPOINT = new Color(0.5f, 0.5f, 1f);
        public static readonly Color COLOR_PARKING = Color.gray;

        //Positions
        public static readonly float SIZE_TILE = 1f;
        public static readonly float HEIGHT_TILE = 0.2f;
        public static readonly float HEIGHT_WALL = 1f;
        public static readonly float SCALE_ROBOT = 0.49f;
        public static readonly float Y_ROBOT_FLOATING = 0.2f;

        //Camera
        public static readonly float CAMERA_SPEED = 10f;
        public static readonly float CAMERA_SENSITIVITY = 3f;

        
        public static readonly string WAITING_MESSAGE = "WAITING FOR ACTIONS ALGORITHM";
        
        //Names drag and drop
        public static readonly string ENDPOINT_CROSS_PART_1 = "x1";
        public static readonly string ENDPOINT_CROSS_PART_2 = "x2";
        public static readonly string ENDPOINT_TEXT = "text";
        public static readonly string ROBOT_AGENT = "Agent";
        public static readonly string ROBOT_AGENTCUBE_BLUE = "AgentCube_Blue";
        public static readonly string ROBOT_CROSS_PART_1 = "x1";
        public static readonly string ROBOT_CROSS_PART_2 = "x2";
        
        //Side channel IDs
        public static readonly string ENV_SIDE_CHANNEL_ID = "621f0a70-4f87-11ea-a6bf-784f4387d1f7";
        public static readonly string TASK_SIDE_CHANNEL_ID = "c11ab982-82b8-4194-b387-3bd0fe9ebdc7";

        //Matrix values
        public static readonly int CODE_WALL = 1;
        public static readonly int CODE_TILE = 0;
        public static readonly int CODE_ENDPOINT = 3;
        public static readonly int CODE_PARKING = 2;
        
        //Task priorities
        public static readonly int PRIORITY_LOW = 1;
        public static readonly int PRIORITY_MEDIUM = 2;
        public static readonly int PRIORITY_HIGH = 3;

        public static readonly string PATH_INPUT_OUTPUT = "/InputOutput.txt";
    }
}
