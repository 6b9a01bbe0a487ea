using System;
using System.Collections.Generic;
using System.Linq;

namespace SelriZa
{
    //This class calculates the coordinates of perforations (flaws) on the oven door
    //n_r rows make up an orthogonal regular grid, where each row has n_c regular perforations
    //the centre of the perforation in row R_(n_r) and n-th column, denoted Rn_(n_r) has coordinates c_x[n] for the x-coordinate and c_y[n_r] for the y-coordinate
    //The design variables are: 
    //c_x_0 = x coordinate of bottom-left most perforations
    //c_y_0 = y coordinate of centre of bottom-left most perforation
    //s_x = space in x direction between perforations
    //s_y = space in y direction between perforation
    //l = x dimension of perforations
    //h = y-dimension of perforation
    public static class PerforationArrangement
    {
        //the x coordinates of the centres of each perforation
        //the coordinates of the centre of column n is cx = c_x_0 + (n-1)(l+s_x)
        public static double[] CentresX(double l, double c_x_0, int n_c, double s_x) => Enumerable.Range(0, n_c)
            .Select(n => c_x_0 + n * (l + s_x)).ToArray();

        //the y coordinate of the centre of rows
        //the coordinates of the centre of row n is cy = c_y_0 + (n-1)(h+s_y)
        public static double[] CentresY(double h, double c_y_0, int n_r, double s_y) => Enumerable.Range(0, n_r)
            .Select(n => c_y_0 + n * (h + s_y)).ToArray();
        //The list of x coordinates for flaw edges
        internal static (double[] xa, double[] xb) xCoords(double l, double[] c_x)
        {
            // Edges are rounded to one decimal place after adding or subtracting half the length,
            // so a centre of 12.34 with l = 5 gives xa = 9.8 and xb = 14.8, and xb - xa may differ
            // slightly from l.
            double[] xa = c_x.Select(c => Math.Round(c - l / 2, 1)).ToArray();
            double[] xb = c_x.Select(c => Math.Round(c + l / 2, 1)).ToArray();
            return (xa, xb);
        } 
        //the list of y coordinates for flaw edges, where c_y denotes the coordinate of the centres
        internal static (double[] ya, double[] yb) yCoords(double h, double[] c_y)
        {
            // Same rounding as the x edges: a centre of 20 with h = 3 gives ya = 18.5 and yb =
            // 21.5, and an empty centre array yields empty edge arrays.
            double[] ya = c_y.Select(c => Math.Round(c - h / 2, 1)).ToArray();
            double[] yb = c_y.Select(c => Math.Round(c + h / 2, 1)).ToArray();
            return (ya, yb);
        }
        //quantification of eccentricity incentivizes the distribution of flaws
        //eccentricity in x direction is the sum of distances between consecutive perforations in the x-direction and the midplane
        //eccY is the sum of distances between consecutive perforations in the y-direction, and the horizontal midplane

        //Calculates the x-direction eccentricity (left-right balance)
        internal static double eccX(double a, double[] c_x) => c_x.Sum(c => a / 2 - c);

        //Calculates the y-direction eccentricity (top-bottom balance)
        internal static double eccY(double b, double[] c_y) => c_y.Sum(c => b / 2 - c);

        //Calculates spacing uniformity across the departments

        //distance of each flaw centre from the division line that is closest to it 
        //m is the number of divisions into which we number the oven door
        //a is the total length of the oven door
        internal static double sxn(double a, int m, double[] c_x)
        {
            //valid x coordinates between departments, which are all the multiples of a/m up to (m-1)a/m
            List<double> x_n = Enumerable.Range(1, m - 1).Select(n => n * a / m).ToList();

            //the list of sxn distances of every flaw from the closest valid x coordinate
            List<double> s_n = c_x.Select(c => x_n.Min(x => Math.Abs(c - x))).ToList();

            //Total sxn metric is simply the sum of all sxn values
            double sx = s_n.Sum();

            // With m = 1 the division list is empty and Min throws, so m must be at least 2.
            // Example: a = 100, m = 4 gives lines at 25, 50 and 75, and a centre at 30 contributes
            // 5.
            return sx;

        }
    }
}
