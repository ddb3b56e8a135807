/*
 * Pairs a grid Position with a rotation in degrees, giving a robot's pose. Two nodes are equal
 * only when both the position and the degrees match, and the hash code combines the two. A null
 * GridPosition hashes as 0, but Equals and ToString read it directly.
 */
namespace Common.Scripts
{
    public class Node
    {
        /// <summary>
        /// is the position the robot is in with its rotation attached
        /// </summary>
        /// <param name="pos">This position is the tile number</param>
        public Node(Position pos, int degrees)
        {
            GridPosition = pos;
            Degrees = degrees;
        }

        public Position GridPosition { get; set; }

        public int Degrees { get; }

        protected bool Equals(Node other)
        {
            return Equals(GridPosition, other.GridPosition) && Degrees == other.Degrees;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Node) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((GridPosition != null ? GridPosition.GetHashCode() : 0) * 397) ^ Degrees;
            }
        }

        public override string ToString()
        {
            return $"({GridPosition.Row},{GridPosition.Column}) {Degrees}";
        }
    }
}
