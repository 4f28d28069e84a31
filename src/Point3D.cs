using System;

namespace Tobii.Research
{
    /// <summary>
    /// Class that describes a point in three dimensional space.
    /// </summary>
    public class Point3D : IEquatable<Point3D>
    {
        /// <summary>
        /// Create a Point3D with the specified values.
        /// </summary>
        /// <param name="x">The point's x coordinate.</param>
        /// <param name="y">The point's y coordinate.</param>
        /// <param name="z">The point's z coordinate.</param>
        public Point3D(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        /// <summary>
        /// The array must hold at least three elements, read in x, y, z order; extra elements are
        /// ignored, and a shorter array throws IndexOutOfRangeException.
        /// </summary>
        internal Point3D(float[] coordinates)
        {
            this.X = coordinates[0];
            this.Y = coordinates[1];
            this.Z = coordinates[2];
        }

        /// <summary>
        /// Gets a value indicating the point's x coordinate.
        /// </summary>
        public float X { get; }

        /// <summary>
        /// Gets a value indicating the point's y coordinate.
        /// </summary>
        public float Y { get; }

        /// <summary>
        /// Gets a value indicating the point's z coordinate.
        /// </summary>
        public float Z { get; }

        /// <summary>
        /// Returns a value indicating whether two objects are equal.
        /// </summary>
        /// <param name="obj1">The first object to be compared.</param>
        /// <param name="obj2">The second object to be compared.</param>
        /// <remarks>This method is related to the == operator</remarks>
        /// <returns>true if both objects are equal, otherwise false</returns>
        public static bool operator ==(Point3D obj1, Point3D obj2)
        {
            // Casting to object forces a reference null test; using == on Point3D here would call
            // this operator again without end.
            if ((object)obj1 == null)
            {
                if ((object)obj2 == null)
                {
                    return true;
                }

                return false;
            }

            return obj1.Equals(obj2);
        }

        /// <summary>
        /// Returns a value indicating whether two objects are not equal.
        /// </summary>
        /// <param name="obj1">The first object to be compared.</param>
        /// <param name="obj2">The second object to be compared.</param>
        /// <remarks>This method is related to the != operator</remarks>
        /// <returns>true if both objects are not equal, otherwise false</returns>
        public static bool operator !=(Point3D obj1, Point3D obj2)
        {
            if ((object)obj1 == null)
            {
                if ((object)obj2 == null)
                {
                    return false;
                }

                return true;
            }

            // Kept as the exact negation of operator ==, including for null operands.
            return (!obj1.Equals(obj2));
        }

        /// <summary>
        /// Returns a value indicating whether this Point3D equals another point.
        /// </summary>
        /// <param name="other">A different point.</param>
        /// <returns>True if both points are equals, otherwise false.</returns>
        public bool Equals(Point3D other)
        {
            // Goes through operator ==, which casts to object before testing null, so this null
            // check does not recurse back into Equals.
            if (other == null)
            {
                return false;
            }

            // Exact float comparison, no tolerance. NaN never equals NaN, so a point holding NaN
            // is not equal even to itself, while 0 and -0 compare equal.
            return ((X == other.X) && (Y == other.Y) && (Z == other.Z));
        }

        /// <summary>
        /// Returns a value indicating whether this Point3D equals another object.
        /// </summary>
        /// <param name="obj">A different object.</param>
        /// <returns>True if both are equals, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // A non-Point3D object becomes null through as, and Equals(Point3D) then returns
            // false.
            return Equals(obj as Point3D);
        }

        /// <summary>
        /// Gets a hash code for this Point3D.
        /// </summary>
        /// <returns>A hash code for this Point3D.</returns>
        public override int GetHashCode()
        {
            // Weighting X by 23 and Y by 17 keeps swapped coordinates apart, so (1,2,3) and
            // (2,1,3) usually hash differently. The multiplications may overflow and wrap, which
            // is harmless for a hash.
            return (((X.GetHashCode() * 23) + (Y.GetHashCode() * 17)) + Z.GetHashCode());
        }
    }
}
