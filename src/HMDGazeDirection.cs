using System;
using System.Diagnostics.CodeAnalysis;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the gaze direction unit vector for an eye in a HMD-based client application.
    /// </summary>
    public class HMDGazeDirection : IEquatable<HMDGazeDirection>
    {
        /// <summary>
        /// Gets the unit vector of the eye gaze direction in the space of the HMD.
        /// </summary>
        public NormalizedPoint3D UnitVector { get; private set; }

        /// <summary>
        /// Gets the validity of the UnitVector
        /// </summary>
        public Validity Validity { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HMDGazeDirection"/> class.
        /// </summary>
        /// <param name="unitVector">The gaze direction unit vector.</param>
        /// <param name="validity">Gaze direction validity.</param>
        public HMDGazeDirection(
            NormalizedPoint3D unitVector,
            Validity validity)
        {
            // Stored as given. The vector is not checked for unit length, and validity is not
            // checked against it.
            this.UnitVector = unitVector;
            this.Validity = validity;
        }

        /// <summary>
        /// Equal operator.
        /// </summary>
        /// <param name="obj1">The first HMDGazeDirection instance.</param>
        /// <param name="obj2">The second HMDGazeDirection instance.</param>
        /// <returns>True if the objects are equal; false if not.</returns>
        public static bool operator ==(HMDGazeDirection obj1, HMDGazeDirection obj2)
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
        /// <param name="obj1">The first HMDGazeDirection instance.</param>
        /// <param name="obj2">The second HMDGazeDirection instance.</param>
        /// <returns>True if the objects are not equal; false if not.</returns>
        public static bool operator !=(HMDGazeDirection obj1, HMDGazeDirection obj2)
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
        public bool Equals(HMDGazeDirection other)
        {
            // Goes through the overloaded ==, which handles null without recursion.
            if (other == null)
                return false;

            // Equal only when the unit vectors compare equal with NormalizedPoint3D's == and the
            // validities match.
            return (this.UnitVector == other.UnitVector)
                && (this.Validity == other.Validity);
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
            return this.Equals(obj as HMDGazeDirection);
        }

        /// <summary>
        /// Gets the hash code for the object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The vector hash is multiplied by 19 so it does not simply add to the validity hash.
            // Both properties are fixed after construction, so the hash stays stable in hash-based
            // collections.
            return
                  this.UnitVector.GetHashCode() * 19
                + this.Validity.GetHashCode()
                ;
        }
    }
}
