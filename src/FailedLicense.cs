using System;
using System.Diagnostics.CodeAnalysis;

namespace Tobii.Research
{
    /// <summary>
    /// Represents a license validation result.
    /// </summary>
    public class FailedLicense : IEquatable<FailedLicense>
    {
        /// <summary>
        /// Gets the license key.
        /// </summary>
        public LicenseKey LicenseKey { get; private set; }

        /// <summary>
        /// Gets the validation result.
        /// </summary>
        public LicenseValidationResult ValidationResult { get; private set; }

        /// <summary>
        /// Internal, so failed licenses are created only inside this assembly. Both properties are
        /// fixed after construction, which keeps the hash stable.
        /// </summary>
        internal FailedLicense(LicenseKey licenseKey, LicenseValidationResult validationResult)
        {
            this.LicenseKey = licenseKey;
            this.ValidationResult = validationResult;
        }

        /// <summary>
        /// Equal operator.
        /// </summary>
        /// <param name="obj1">The first FailedLicense instance.</param>
        /// <param name="obj2">The second FailedLicense instance.</param>
        /// <returns>True if the objects are equal; false if not.</returns>
        public static bool operator ==(FailedLicense obj1, FailedLicense obj2)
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
        /// <param name="obj1">The first FailedLicense instance.</param>
        /// <param name="obj2">The second FailedLicense instance.</param>
        /// <returns>True if the objects are not equal; false if not.</returns>
        public static bool operator !=(FailedLicense obj1, FailedLicense obj2)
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
        public bool Equals(FailedLicense other)
        {
            // Goes through the overloaded ==, which handles null without recursion.
            if (other == null)
                return false;

            // Both parts are compared with their own == operators. A different key or a different
            // result makes the two unequal.
            return (this.LicenseKey == other.LicenseKey)
                && (this.ValidationResult == other.ValidationResult);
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
            return this.Equals(obj as FailedLicense);
        }

        /// <summary>
        /// Gets the hash code for the object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The key hash is multiplied by 17 so it does not simply add to the result hash. Any
            // change to Equals must be mirrored here.
            return
                  this.LicenseKey.GetHashCode() * 17
                + ValidationResult.GetHashCode()
                ;
        }
    }
}
