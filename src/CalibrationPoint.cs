using System;
using System.Diagnostics.CodeAnalysis;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the calibration result at given target position.
    /// </summary>
    public class CalibrationPoint : IEquatable<CalibrationPoint>
    {
        /// <summary>
        /// Gets the target positions as normalized coordinates from the display area.
        /// </summary>
        public NormalizedPoint2D PositionOnDisplayArea { get; private set; }

        /// <summary>
        /// Gets the calibration samples for the target position.
        /// </summary>
        public CalibrationSampleCollection CalibrationSamples { get; private set; }

        /// <summary>
        /// Internal, so points are built only inside this assembly. Both properties are fixed after
        /// construction, which keeps the hash stable.
        /// </summary>
        internal CalibrationPoint(NormalizedPoint2D positionOnDisplayArea, CalibrationSampleCollection calibrationSamples)
        {
            // The position is stored as given, with no range check on the normalized coordinates.
            this.PositionOnDisplayArea = positionOnDisplayArea;
            // The samples collection is stored by reference, and equality later depends on that
            // exact instance.
            this.CalibrationSamples = calibrationSamples;
        }

        /// <summary>
        /// Equal operator.
        /// </summary>
        /// <param name="obj1">The first CalibrationPoint instance.</param>
        /// <param name="obj2">The second CalibrationPoint instance.</param>
        /// <returns>True if the objects are equal; false if not.</returns>
        public static bool operator ==(CalibrationPoint obj1, CalibrationPoint obj2)
        {
            // ReferenceEquals avoids calling this operator again. Two nulls are equal.
            if (ReferenceEquals(obj1, null))
                return ReferenceEquals(obj2, null);
            else
                return obj1.Equals(obj2);
        }

        /// <summary>
        /// Not equal operator.
        /// </summary>
        /// <param name="obj1">The first CalibrationPoint instance.</param>
        /// <param name="obj2">The second CalibrationPoint instance.</param>
        /// <returns>True if the objects are not equal; false if not.</returns>
        public static bool operator !=(CalibrationPoint obj1, CalibrationPoint obj2)
        {
            // Exact negation of ==, including the null cases.
            if (ReferenceEquals(obj1, null))
                return !ReferenceEquals(obj2, null);
            else
                return !obj1.Equals(obj2);
        }

        /// <summary>
        /// Tells if this object and the given object are equal.
        /// </summary>
        /// <param name="other">The object to compare this object against.</param>
        /// <returns>True if the objects are equal; false if not.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "The input cannot be null since a null reference is handled before use.")]
        public bool Equals(CalibrationPoint other)
        {
            // Goes through the overloaded ==, which handles null without recursion.
            if (other == null)
                return false;

            // Positions are compared with NormalizedPoint2D's == operator, but samples only by
            // reference. Two points with equal samples held in different collection instances are
            // unequal.
            return (this.PositionOnDisplayArea == other.PositionOnDisplayArea)
                && (object.ReferenceEquals(this.CalibrationSamples, other.CalibrationSamples));
        }

        /// <summary>
        /// Tells if this object and the given object are equal.
        /// </summary>
        /// <param name="obj">The object to compare this object against.</param>
        /// <returns>True if the objects are equal; false if not.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // An object of another type becomes null through as, so the result is false.
            return this.Equals(obj as CalibrationPoint);
        }

        /// <summary>
        /// Gets the hash code for the object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The position hash is multiplied by 17 so it does not simply add to the samples hash.
            // Any change to Equals must be mirrored here.
            return
                  PositionOnDisplayArea.GetHashCode() * 17
                + CalibrationSamples.GetHashCode()
                ;
        }
    }
}
