using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Tobii.Research
{
    /// <summary>
    /// Represents a collection of calibration points.
    /// </summary>
    public class CalibrationPointCollection : ReadOnlyCollection<CalibrationPoint>
    {
        /// <summary>
        /// Initializes a new instance of <see cref="CalibrationPointCollection"/> class.
        /// </summary>
        /// <param name="calibrationPoints">Calibration points to be part of this collection.</param>
        internal CalibrationPointCollection(IList<CalibrationPoint> calibrationPoints) : base(calibrationPoints)
        {
        }
    }
}
