/*
 * Holds eight geometric limits, in millimetres, for perforation layouts: a minimum area and
 * height, plus minimum and maximum spacing and edge clearance along x and y. BestCentre reads the
 * spacing and clearance values when placing centres. Every property stays publicly settable after
 * construction.
 */
using System.Linq;
using System.Numerics;

namespace SelriZa
{
    // This class describes the grid that will tell us if a given geometrical configuration is feassible or not.

    public class Constraints
    {
        //constructor
        public Constraints(double _A_min, double _h_min, double _s_x_min, double _s_x_max, double _s_x_o, double _s_y_min, double _s_y_max, double _s_y_o)
        {
            A_min = _A_min;
            h_min = _h_min;
            s_x_min = _s_x_min;
            s_x_max = _s_x_max;
            s_x_o = _s_x_o;
            s_y_min = _s_y_min;
            s_y_max = _s_y_max;
            s_y_o = _s_y_o;
        }
        public double A_min { get; set; }
        public double h_min { get; set; }
        public double s_x_min { get; set; }
        public double s_x_max { get; set; }
        public double s_x_o { get; set; }
        public double s_y_min { get; set; }
        public double s_y_max { get; set; }
        public double s_y_o { get; set; }

        public override string ToString()
        {
            string constraintSummary = "Geometrical constraints:\n";
            // Each number is formatted with double.ToString(), so the decimal separator follows
            // the current culture.
            constraintSummary += "Perforations not smaller than " + A_min.ToString() + "mm^2 or " + h_min.ToString() + "mm in height,\n";
            constraintSummary += "Perforations spaced more than " + s_x_min.ToString() + "mm apart from the length (x) and more than " + s_y_min.ToString() + "mm apart along the width (y) of the plate,\n";
            constraintSummary += "Perforations not exceed a spacing of " + s_x_max.ToString() + "mm along the length (x) and " + s_y_max.ToString() + "mm along the width (y) of the plate,\n";
            // s_x_o is the clearance to the loaded edge and s_y_o the clearance to the unloaded
            // edge. BestCentre subtracts each one twice from the matching plate dimension.
            constraintSummary += "Perforations not closer than " + s_x_o.ToString() + "mm to the loaded edge (plate width) and " + s_y_o.ToString() + "mm to the unloaded edge (plate length).";
            return constraintSummary;
        }
    }
}
