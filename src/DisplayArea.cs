using System;
using System.Diagnostics.CodeAnalysis;

namespace Tobii.Research
{
    /// <summary>
    /// Represents the areas of a display.
    /// </summary>
    public class DisplayArea : IEquatable<DisplayArea>
    {
        /// <summary>
        /// Only these three corners are stored. BottomRight, Width and Height are derived from them
        /// and must be recalculated whenever one of them changes.
        /// </summary>
        private Point3D topLeft;
        private Point3D bottomLeft;
        private Point3D topRight;

        /// <summary>
        /// Gets or sets the bottom left corner of the display area, in millimeters from the origin of the Track Box.
        /// </summary>
        public Point3D BottomLeft
        {
            get { return this.bottomLeft; }
            set
            {
                // The field is assigned before Calculate runs so that the new corner is used.
                // Setting several corners one at a time leaves derived values built from a mix of
                // old and new corners until the last one is set.
                this.bottomLeft = value;

                this.Calculate();
            }
        }

        /// <summary>
        /// Gets the bottom right corner of the display area, in millimeters from the origin of the Track Box.
        /// </summary>
        public Point3D BottomRight { get; private set; }

        /// <summary>
        /// Gets the height of the display area, in millimeters.
        /// </summary>
        public float Height { get; private set; }

        /// <summary>
        /// Gets or sets the top left corner of the display area, in millimeters from the origin of the Track Box.
        /// </summary>
        public Point3D TopLeft
        {
            get { return this.topLeft; }
            set
            {
                // Assigned before Calculate for the same reason as BottomLeft.
                this.topLeft = value;

                this.Calculate();
            }
        }

        /// <summary>
        /// Gets or sets the top right corner of the display area, in millimeters from the origin of the Track Box.
        /// </summary>
        public Point3D TopRight
        {
            get { return this.topRight; }
            set
            {
                // Assigned before Calculate for the same reason as BottomLeft.
                this.topRight = value;

                this.Calculate();
            }
        }

        /// <summary>
        /// Gets the width of the display area, in millimeters.
        /// </summary>
        public float Width { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayArea" /> class.
        /// </summary>
        /// <param name="topLeft">The top left corner of the display area, in millimeters from the origin of the Track Box.</param>
        /// <param name="bottomLeft">The bottom left corner of the display area, in millimeters from the origin of the Track Box.</param>
        /// <param name="topRight">The top right corner of the display area, in millimeters from the origin of the Track Box.</param>
        public DisplayArea(Point3D topLeft, Point3D bottomLeft, Point3D topRight)
        {
            // The fields are set directly rather than through the properties, so Calculate runs
            // once instead of three times.
            this.topLeft = topLeft;
            this.bottomLeft = bottomLeft;
            this.topRight = topRight;

            this.Calculate();
        }

        /// <summary>
        /// BottomRight, Width and Height are taken from the device as given rather than computed,
        /// so they can differ from what Calculate would produce. A later corner setter replaces
        /// them with computed values.
        /// </summary>
        internal DisplayArea(Research.TobiiProInterop.InteropDisplayArea interopDisplayArea)
        {
            this.bottomLeft = new Point3D
                (
                interopDisplayArea.BottomLeftX,
                interopDisplayArea.BottomLeftY,
                interopDisplayArea.BottomLeftZ
                );
            this.BottomRight = new Point3D
                (
                interopDisplayArea.BottomRightX,
                interopDisplayArea.BottomRightY,
                interopDisplayArea.BottomRightZ
                );
            this.Height = interopDisplayArea.Height;
            this.topLeft = new Point3D
                (
                interopDisplayArea.TopLeftX,
                interopDisplayArea.TopLeftY,
                interopDisplayArea.TopLeftZ
                );
            this.topRight = new Point3D
                (
                interopDisplayArea.TopRightX,
                interopDisplayArea.TopRightY,
                interopDisplayArea.TopRightZ
                );
            this.Width = interopDisplayArea.Width;
        }

        /// <summary>
        /// Equal operator.
        /// </summary>
        /// <param name="obj1">The first DisplayArea instance.</param>
        /// <param name="obj2">The second DisplayArea instance.</param>
        /// <returns>True if the objects are equal; false if not.</returns>
        public static bool operator ==(DisplayArea obj1, DisplayArea obj2)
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
        /// <param name="obj1">The first DisplayArea instance.</param>
        /// <param name="obj2">The second DisplayArea instance.</param>
        /// <returns>True if the objects are not equal; false if not.</returns>
        public static bool operator !=(DisplayArea obj1, DisplayArea obj2)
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
        public bool Equals(DisplayArea other)
        {
            if (other == null)
                return false;

            // The derived values are compared as well as the corners. Width and Height use exact
            // float equality, so tiny rounding differences make two areas unequal.
            return (this.BottomLeft == other.BottomLeft)
                && (this.BottomRight == other.BottomRight)
                && (this.Height == other.Height)
                && (this.TopLeft == other.TopLeft)
                && (this.TopRight == other.TopRight)
                && (this.Width == other.Width);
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
            return this.Equals(obj as DisplayArea);
        }

        /// <summary>
        /// Gets the hash code for the object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Each term has its own multiplier so that equal values in different corners do not
            // cancel out. Corner setters change this hash, so an area must not be changed while it
            // is a key in a hash-based collection.
            return
                  BottomLeft.GetHashCode() * 31
                + BottomRight.GetHashCode() * 29
                + Height.GetHashCode() * 23
                + TopLeft.GetHashCode() * 19
                + TopRight.GetHashCode() * 17
                + Width.GetHashCode()
                ;
        }

        /// <summary>
        /// Calculates the Height, Width and BottomRight based on the other properties set.
        /// </summary>
        private void Calculate()
        {
            // Height is the length of the left edge, from top left to bottom left. For example,
            // top left (0, 300, 0) and bottom left (0, 0, 0) give 300.
            this.Height = (float)Math.Sqrt(Math.Pow(this.topLeft.X - this.bottomLeft.X, 2) + Math.Pow(this.topLeft.Y - this.bottomLeft.Y, 2) + Math.Pow(this.topLeft.Z - this.bottomLeft.Z, 2));

            // Width is the length of the top edge. For example, top left (0, 300, 0) and top right
            // (500, 300, 0) give 500.
            this.Width = (float)Math.Sqrt(Math.Pow(this.topLeft.X - this.topRight.X, 2) + Math.Pow(this.topLeft.Y - this.topRight.Y, 2) + Math.Pow(this.topLeft.Z - this.topRight.Z, 2));

            // BottomRight completes the parallelogram as bottomLeft + (topRight - topLeft). With
            // the corners above this gives (500, 0, 0).
            var bottomRightX = this.topRight.X - this.topLeft.X + this.bottomLeft.X;
            var bottomRightY = this.topRight.Y - this.topLeft.Y + this.bottomLeft.Y;
            var bottomRightZ = this.topRight.Z - this.topLeft.Z + this.bottomLeft.Z;

            this.BottomRight = new Point3D(bottomRightX, bottomRightY, bottomRightZ);
        }
    }
}
