/*
 * Rectangle given by its four edge coordinates; it cannot be changed after construction, and the
 * parameterless form is all zeros.
 */
using System;

using Newtonsoft.Json;

namespace FMLayoutLens_Core
{
	public class FMC_BoundingBox
	{
        public FMC_BoundingBox(double left, double right, double top, double bottom) {
            Left = left; Right = right; Top = top; Bottom = bottom;
        }

        public FMC_BoundingBox() {
            Left = 0; Right = 0; Top = 0; Bottom = 0;
        }

        public double Left { get; }

        public double Right { get; }

        public double Top { get; }

        public double Bottom { get; }

        public override string ToString()
        {
            // Prints in Left, Right, Top, Bottom order, not corner order; e.g. (1, 5, 2, 8) prints
            // "1, 5, 2, 8".
            return String.Format("{0}, {1}, {2}, {3}", Left, Right, Top, Bottom);
        }
    }
}
