using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

namespace Tobii.Research
{
    /// <summary>
    /// Represents calibration data.
    /// </summary>
    [DataContract]
    public class CalibrationData : IEquatable<CalibrationData>
    {
        /// <summary>
        /// Gets and sets the byte array containing calibration data.
        /// </summary>
        [DataMember]
        public byte[] Data { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationData"/> class.
        /// </summary>
        /// <param name="data">Calibration data as a byte array.</param>
        public CalibrationData(byte[] data)
        {
            // The array is stored by reference and not copied. Later writes to it by the caller
            // show through Data and change equality.
            this.Data = data;
        }

        /// <summary>
        /// Equal operator.
        /// </summary>
        /// <param name="obj1">The first CalibrationData instance.</param>
        /// <param name="obj2">The second CalibrationData instance.</param>
        /// <returns>True if the objects are equal; false if not.</returns>
        public static bool operator ==(CalibrationData obj1, CalibrationData obj2)
        {
            // ReferenceEquals is used instead of == so the null test does not call this operator
            // again. Two nulls are equal, and null against non-null is unequal.
            if (ReferenceEquals(obj1, null))
                return ReferenceEquals(obj2, null);
            else
                return obj1.Equals(obj2);
        }

        /// <summary>
        /// Not equal operator.
        /// </summary>
        /// <param name="obj1">The first CalibrationData instance.</param>
        /// <param name="obj2">The second CalibrationData instance.</param>
        /// <returns>True if the objects are not equal; false if not.</returns>
        public static bool operator !=(CalibrationData obj1, CalibrationData obj2)
        {
            // Kept as the exact negation of ==, including the null cases.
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
        public bool Equals(CalibrationData other)
        {
            // This == goes to the overloaded operator, which tests ReferenceEquals first, so it
            // does not recurse back into Equals.
            if (other == null)
                return false;

            // Compares contents byte by byte. Separate arrays holding the same bytes in the same
            // order and length are equal.
            return this.Data.SequenceEqual(other.Data);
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
            return this.Equals(obj as CalibrationData);
        }

        /// <summary>
        /// Gets the hash code for the object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Hashes the bytes, not the array reference, so objects that Equals finds equal get
            // the same hash code.
            return this.Data.Aggregate(17, (hash, b) => unchecked(hash * 31 + b));
        }
    }
}
