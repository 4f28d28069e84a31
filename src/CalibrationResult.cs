using System.Diagnostics.CodeAnalysis;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the results of a computed calibration.
    /// </summary>
    public class CalibrationResult
    {
        /// <summary>
        /// Gets a collection of calibration points to evaluate.
        /// </summary>
        public CalibrationPointCollection CalibrationPoints { get; private set; }

        /// <summary>
        /// Gets a value describing the result of the calibration.
        /// </summary>
        public CalibrationStatus Status { get; private set; }

        /// <summary>
        /// Internal, so results come only from inside this assembly. The private setters fix both
        /// values after construction.
        /// </summary>
        internal CalibrationResult(CalibrationPointCollection calibrationPoints, CalibrationStatus status)
        {
            // The point collection is stored by reference, not copied.
            this.CalibrationPoints = calibrationPoints;
            this.Status = status;
        }
    }
}
