using System.Diagnostics.CodeAnalysis;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the results of a computed calibration.
    /// </summary>
    public class HMDCalibrationResult
    {
        /// <summary>
        /// Gets a value describing the result of the calibration.
        /// </summary>
        public CalibrationStatus Status { get; private set; }

        /// <summary>
        /// Internal, so results come only from this assembly. The status is fixed after
        /// construction.
        /// </summary>
        internal HMDCalibrationResult(CalibrationStatus status)
        {
            this.Status = status;
        }
    }
}
