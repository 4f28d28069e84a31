using System;
using System.Diagnostics.CodeAnalysis;

namespace Tobii.Research
{
    /// <summary>
    /// Represents eye data received for an HMD-based client application.
    /// </summary>
    public class HMDEyeData : IEquatable<HMDEyeData>
    {
        /// <summary>
        /// Gets the gaze direction of the eye in the space of the HMD.
        /// </summary>
        public HMDGazeDirection GazeDirection { get; private set; }

        /// <summary>
        /// Gets the pupil diameter.
        /// </summary>
        public PupilData Pupil { get; private set; }

        /// <summary>
        /// Gets the origin of the eye in the space of the device.
        /// </summary>
        public HMDGazeOrigin GazeOrigin { get; private set; }

        /// <summary>
        /// Gets the pupil position on the retina
        /// as a normalized pair of angle values in the HMD lens space where (0,0) is where the line from the center of
        /// the lens to the center of the HMD display intersects the lens.
        /// </summary>
        public HMDPupilPosition PupilPosition { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HMDEyeData"/> class.
        /// </summary>
        /// <param name="gazeDirection">The gaze direction.</param>
        /// <param name="pupil">The pupil data.</param>
        /// <param name="gazeOrigin">The compute gaze origin.</param>
        /// <param name="pupilPosition">The pupil position.</param>
        public HMDEyeData(
            HMDGazeDirection gazeDirection,
            PupilData pupil,
            HMDGazeOrigin gazeOrigin,
            HMDPupilPosition pupilPosition)
        {
            // The public constructor stores the given references as is, with no null checks.
            this.GazeDirection = gazeDirection;
            this.Pupil = pupil;
            this.GazeOrigin = gazeOrigin;
            this.PupilPosition = pupilPosition;
        }

        /// <summary>
        /// Equal operator.
        /// </summary>
        /// <param name="obj1">The first HMDEyeData instance.</param>
        /// <param name="obj2">The second HMDEyeData instance.</param>
        /// <returns>True if the objects are equal; false if not.</returns>
        public static bool operator ==(HMDEyeData obj1, HMDEyeData obj2)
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
        /// <param name="obj1">The first HMDEyeData instance.</param>
        /// <param name="obj2">The second HMDEyeData instance.</param>
        /// <returns>True if the objects are not equal; false if not.</returns>
        public static bool operator !=(HMDEyeData obj1, HMDEyeData obj2)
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
        public bool Equals(HMDEyeData other)
        {
            // Goes through the overloaded ==, which handles null without recursion.
            if (other == null)
                return false;

            // Each component is compared with its own == operator. For GazeDirection that means
            // equal unit vector and validity.
            return (this.GazeDirection == other.GazeDirection)
                && (this.Pupil == other.Pupil)
                && (this.GazeOrigin == other.GazeOrigin)
                && (this.PupilPosition == other.PupilPosition);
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
            return this.Equals(obj as HMDEyeData);
        }

        /// <summary>
        /// Gets the hash code for the object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Each component has its own multiplier so that equal hashes in different positions do
            // not cancel out. Equal objects hash alike only while each component's hash agrees
            // with its ==. Any change to Equals must be mirrored here.
            return
                  this.GazeDirection.GetHashCode() * 19
                + this.Pupil.GetHashCode() * 17
                + this.GazeOrigin.GetHashCode() * 23
                + this.PupilPosition.GetHashCode()
                ;
        }
    }
}
