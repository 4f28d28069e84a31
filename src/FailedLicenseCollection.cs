using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Tobii.Research
{
    /// <summary>
    /// Represents a collection of failed licenses.
    /// </summary>
    public class FailedLicenseCollection : ReadOnlyCollection<FailedLicense>
    {
        /// <summary>
        /// Wraps the given list without copying it, so later changes to that list show through this
        /// collection.
        /// </summary>
        internal FailedLicenseCollection(IList<FailedLicense> failedLicenses) : base(failedLicenses)
        {
        }
    }
}
