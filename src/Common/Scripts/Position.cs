/*
 * Row and column cell in the warehouse matrix, with value equality so it works as a dictionary
 * key, for example for endPoints. Row and Column are settable, so changing one after it is used as
 * a key moves its hash. Example: (2,3) hashes to 794 XOR 3, which is 793.
 */
using DefaultNamespace;

namespace Common.Scripts
{
    // a position which is used by the world to indicate a real position in a matrix
    public class Position
    {
        public Position(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; set; }
        public int Column { get; set; }

        protected bool Equals(Position other)
        {
            return Row == other.Row && Column == other.Column;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Position) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Row * 397) ^ Column;
            }
        }

        public override string ToString()
        {
            return $"({Row},{Column})";
        }
    }
}
