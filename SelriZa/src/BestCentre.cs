/*
 * Places perforation centres on a plate and returns rounded centre arrays, or null when no layout
 * meets the spacing limits in Constraints. locateXcentres_Type1 spreads candidate layouts between
 * the tightest and loosest allowed spacing and picks one by the proxy from
 * PerforationArrangement.sxn. locateXcentres_Type2 scans edge distances, keeps the one with the
 * highest LPB-A capacity from Capacity, and moves the edge distance inward while the mode
 * classifier still reports LPB_B. locateYcentres picks a row spacing and centres the rows on y/2.
 * A single column or row is placed at half the plate dimension, and geometry and limits are fixed
 * at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelriZa
{
    internal class BestCentre
    {

        internal BestCentre(Geometry geometry, Constraints constraints, double length, double height, int no_columns, int no_rows)
        {
            _geometry = geometry;
            _constraints = constraints;
            _length = length;
            _height = height;
            _noRows = no_rows;
            _noCols = no_columns;
        }

        private Geometry _geometry { get; set; }

        private Constraints _constraints { get; set; }

        private double _length { get; set; }

        private double _height { get; set; }

        private int _noRows { get; set; }

        private int _noCols { get; set; }

        internal double[] locateXcentres_Type1(int nOptions)
        {
            double sxMin = _constraints.s_x_min;
            double sxMax = _constraints.s_x_max;
            double[] c_x;
            if (_noCols > 1)
            {
                // sxTot is the width left after both edge clearances, and bMin and bMax are the
                // block widths at the smallest and largest spacing. With x = 1000, s_x_o = 50,
                // three columns of length 100 and spacings from 20 to 100, this gives sxTot = 900,
                // bMin = 340 and bMax = 500.
                double sxTot = _geometry.x - 2 * _constraints.s_x_o;
                double bMin = _noCols * _length + (_noCols - 1) * sxMin;
                double bMax = _noCols * _length + (_noCols - 1) * sxMax;

                double start;
                double end;
                if (bMin < sxTot && bMax < sxTot)
                {
                    // Both blocks fit, so start is the first centre of the centred tight block and
                    // end is that of the centred loose block; the example gives start = 380 and
                    // end = 300.
                    start = (_geometry.x / 2) - (bMin / 2) + _length / 2;
                    end = (_geometry.x / 2) - (bMax / 2) + _length / 2;
                }
                else if (bMin > sxTot)
                {
                    // Even the tight block does not fit. Zeroing both spacings makes the
                    // positive-spacing check below fail, so the method returns null.
                    sxMax = 0;
                    sxMin = 0;
                    start = end = _geometry.x / 2;
                }
                else
                {
                    // Only the loose block overflows. end comes from a block that fills sxTot, and
                    // sxMax is cut to the spacing that fills it exactly.
                    start = (_geometry.x / 2) - (bMin / 2) + _length / 2;
                    end = (_geometry.x / 2) - (sxTot / 2) + _length / 2;
                    sxMax = (sxTot - _noCols * _length) / (_noCols - 1);
                }

                if (sxMin > 0 && sxMax > 0)
                {   // Contribute to LPB mode

                    // The two arrays run in opposite directions, so index i pairs the leftmost
                    // first centre with the widest spacing and the rightmost with the tightest.
                    // Each candidate block therefore stays centred on the plate.
                    double[] xCentres = _linspace(end, start, nOptions);
                    double[] sxSpacings = _linspace(sxMax, sxMin, nOptions);
                    List<double[]> c_Xs = new List<double[]>();
                    List<double> capByProxy = new List<double>();
                    for (int i = 0; i < nOptions; i++)
                    {
                        double[] c_X = PerforationArrangement.CentresX(_length, xCentres[i], _noCols, sxSpacings[i]);
                        c_Xs.Add(c_X);
                        double s_xn = PerforationArrangement.sxn(_geometry.x, _geometry.m, c_X);
                        capByProxy.Add(s_xn);
                    }

                    // Decision-making logic
                    double? decision = null;
                    // For a single row of short perforations, only candidates whose spacing
                    // exceeds the perforation length count, and the smallest proxy wins. If none
                    // qualifies, decision stays null and the result is null. Otherwise fewer than
                    // four columns take the smallest proxy, and four or more take the largest.
                    if (_noRows == 1 && (_length / _geometry.y) <= 0.15)
                    {
                        var filteredSpacings = new List<(double capByProxy, double sxSpacing)>();
                        for (int i = 0; i < capByProxy.Count; i++)
                        {
                            if (sxSpacings[i] > _length)
                            {
                                filteredSpacings.Add((capByProxy[i], sxSpacings[i]));
                            }
                        }
                        if (filteredSpacings.Count > 0)
                        {
                            decision = filteredSpacings.Min(f => f.Item1);
                        }
                    }
                    else if (_noCols < 4)
                    {
                        decision = capByProxy.Min();
                    }
                    else // n_c >= 4
                    {
                        decision = capByProxy.Max();
                    }

                    // Final selection and double-check
                    if (decision != null)
                    {
                        // IndexOf returns the first candidate with that proxy, so ties go to the
                        // lower index. After rounding to 0.1, the gap between the first two
                        // perforations must still be at least sxMin and the proxy must be
                        // positive, or the method returns null.
                        int decisionIndex = capByProxy.IndexOf(decision.Value);
                        double[] c_x_FINAL = c_Xs[decisionIndex].Select(c => Math.Round(c, 1)).ToArray();
                        var (xstarts, xends) = PerforationArrangement.xCoords(_length, c_x_FINAL);
                        double Sx2 = xstarts[1];
                        double Sx1 = xends[0];

                        if (!(Sx2 - Sx1 < sxMin || decision <= 0))
                        {
                            c_x = c_x_FINAL;
                        }
                        else
                        {
                            c_x = null;
                        }
                    }
                    else
                    {
                        c_x = null;
                    }
                }
                else
                {
                    c_x = null;
                }
            }
            else
            {
                c_x = new double[] { _geometry.x / 2 };
            }
            return c_x;
        }

        internal double[] locateXcentres_Type2()
        {
            double sxMin = _constraints.s_x_min;
            double sxMax = _constraints.s_x_max;
            double sxO = _constraints.s_x_o;
            double[] c_x;

            if (_noCols > 1)
            {
                double sx = double.NaN;
                double c_x_start = double.NaN;
                // Edge distances are scanned as fractions of the plate width y, in 50 steps from
                // s_x_o/y up to x/y. For each one, sx_variable is the column spacing left when
                // both edges take that distance. Only positive spacings are kept, and they are
                // also stored as fractions of y.
                double[] search_space = _linspace(sxO / _geometry.y, _geometry.x / _geometry.y, 50);
                double[] sx_variable = new double[search_space.Length];

                for (int j = 0; j < search_space.Length; j++)
                {
                    sx_variable[j] = (_geometry.x - 2 * _geometry.y * search_space[j] - _noCols * _length) / (_noCols - 1);
                }

                var valid_space = new List<double>();
                var valid_sx_variable = new List<double>();
                for (int j = 0; j < sx_variable.Length; j++)
                {
                    if (sx_variable[j] > 0)
                    {
                        valid_space.Add(search_space[j]);
                        valid_sx_variable.Add(sx_variable[j] / _geometry.y);
                    }
                }

                (double placement, double spacing) = localStaggering(_geometry, _length, _height, _noCols, valid_space, valid_sx_variable);
                // localStaggering returns NaN for both values when no scanned distance was valid,
                // and that case yields null.
                if (!double.IsNaN(placement) && !double.IsNaN(spacing))
                {
                    sxO = placement;
                    double c_xFirst = sxO + _length / 2;
                    c_x = PerforationArrangement.CentresX(_length, c_xFirst, _noCols, spacing);
                    double[] c_yD = Enumerable.Repeat(_geometry.y / 2, _noCols).ToArray();
                    ModeBuckle buckleMode = Capacity.localBucklingMode(_geometry, _length, _height, _noCols, _noRows, c_x, c_yD);
                    // sx fills the remaining width exactly, so c_x_start equals sxO at this point.
                    // For example, x = 1000, three columns of 100 and sxO = 100 give sx = 250 and
                    // c_x_start = 100.
                    sx = (_geometry.x - _noCols * _length - 2 * sxO) / (_noCols - 1);
                    c_x_start = (_geometry.x - _noCols * _length - (_noCols - 1) * sx) / 2;

                    // Each pass moves the edge distance inward by another tenth of the first
                    // placement, then recomputes the spacing, the centres and the mode. The loop
                    // ends only when the mode is no longer LPB_B.
                    while (buckleMode == ModeBuckle.LPB_B)
                    {
                        sxO += 0.1 * placement;
                        c_xFirst = sxO + _length / 2;
                        sx = (_geometry.x - _noCols * _length - 2 * sxO) / (_noCols - 1);
                        c_x = PerforationArrangement.CentresX(_length, c_xFirst, _noCols, sx);
                        c_yD = Enumerable.Repeat(_geometry.y / 2, _noCols).ToArray();
                        buckleMode = Capacity.localBucklingMode(_geometry, _length, _height, _noCols, _noRows, c_x, c_yD);
                        c_x_start = sxO;
                        // Once the spacing would drop below sxMin, it is held at sxMin and the
                        // block is re-centred. A null set here remains only if the mode changes on
                        // this same pass, because any later pass rebuilds c_x.
                        if (sx < sxMin)
                        {
                            sx = sxMin;
                            c_x_start = (_geometry.x - _noCols * _length - (_noCols - 1) * sx) / 2;
                            if (c_x_start < _constraints.s_x_o)
                            {
                                c_x = null;
                            }
                        }
                    }
                }
                else
                {
                    c_x = null;
                }

                if (c_x != null)
                {
                    // The final centres start from c_x_start, the edge distance of the last pass.
                    // With sx clamped to sxMin, it is recomputed from sx, which re-centres the block.
                    double c_xFirst = c_x_start + _length / 2;
                    double[] c_xFIN = PerforationArrangement.CentresX(_length, c_xFirst, _noCols, sx);
                    c_x = c_xFIN.Select(c => Math.Round(c, 1)).ToArray();
                }
            }
            else
            {
                c_x = new double[] { _geometry.x / 2 };
            }
            return c_x;
        }

        internal double[] locateYcentres()
        {
            double syMin = _constraints.s_y_min;
            double syMax = _constraints.s_y_max;
            double[] c_y;

            if (_noRows > 1)
            {
                // sY is the width left after both unloaded-edge clearances, and s_yTemp is the row
                // spacing that would fill it. Cutting syMax to s_yTemp keeps the widest choice
                // inside sY.
                double sY = _geometry.y - (2 * _constraints.s_y_o);
                double s_yTemp = (sY - (_noRows * _height)) / (_noRows - 1);
                if (s_yTemp < syMax) syMax = s_yTemp;

                double s_y;
                // The widest allowed spacing is used for the listed combinations of m, column
                // count and size ratios. Otherwise the tightest spacing is used when s_yTemp
                // exceeds it, and null is returned when it does not.
                if ((_geometry.m == 1 && ((_height / _geometry.y <= 0.05 && _noCols == 1) || (_height / _length > 1 && _noCols > 1))) ||
                    (_geometry.m == 2 && _noCols > 1 && (_height / _geometry.y <= 0.05)))
                {
                    s_y = syMax;
                }
                else if (_geometry.m >= 3 && _noCols > 1 && _noRows == 2 && (_height / _geometry.y <= 0.05) && _length * _height <= Math.Pow(0.125 * _geometry.y, 2))
                {
                    s_y = syMax;
                }
                else if (s_yTemp > syMin)
                {
                    s_y = syMin;
                }
                else
                {
                    return null;
                }

                // The row block is centred on y/2. With y = 500, two rows of height 50 and s_y =
                // 100, the block is 200 wide and the first centre lies at 175.
                double c_yStart = _geometry.y / 2 - ((_noRows * _height + (_noRows - 1) * s_y) / 2) + _height / 2;
                double[] c_yTemp = PerforationArrangement.CentresY(_height, c_yStart, _noRows, s_y);
                var (ystarts, yends) = PerforationArrangement.yCoords(_height, c_yTemp);
                double Sy2 = ystarts[1];
                double Sy1 = yends[0];
                // The gap is rechecked after placement. A widest-spacing choice that s_yTemp has
                // cut below syMin fails this check and returns null.
                if (Sy2 - Sy1 < syMin)
                {
                    return null;
                }
                c_y = c_yTemp.Select(c => Math.Round(c, 1)).ToArray();
            }
            else
            {
                c_y = new double[] { _geometry.y / 2 };
            }
            return c_y;

        }

        /// <summary>
        /// Returns evenly spaced values that include both ends, so linspace(0, 1, 5) gives 0, 0.25,
        /// 0.5, 0.75 and 1. A num of 1 or less returns only start, and a start above end gives a
        /// descending array.
        /// </summary>
        private static double[] _linspace(double start, double end, int num)
        {
            if (num <= 1) return new[] { start };

            double step = (end - start) / (num - 1);
            double[] array = new double[num];
            for (int i = 0; i < num; i++)
                array[i] = start + step * i;

            return array;
        }

        /// <summary>
        /// h/b and the three cubic coefficients, the same polynomials used in Capacity.lpbACapacity
        /// and _turningPoint.
        /// </summary>
        internal static (double a, double Coef25, double Coef50, double Coef75) aspectCoefficients(double h, double b)
        {
            // For h/b = 0.5 the three coefficients are about −0.80, 2.00 and 2.30.
            double a = h / b;
            double Coef25 = 66.667 * Math.Pow(a, 3) - 145 * Math.Pow(a, 2) + 106.83 * a - 26.3;
            double Coef50 = -50 * Math.Pow(a, 3) + 125 * Math.Pow(a, 2) - 102 * a + 28;
            double Coef75 = -91.667 * Math.Pow(a, 3) + 207.5 * Math.Pow(a, 2) - 157.83 * a + 40.8;
            return (a, Coef25, Coef50, Coef75);
        }

        /// <summary>
        /// sxos and sxs hold paired edge distances and spacings as fractions of g.y, so sxs needs
        /// at least as many entries as sxos. Each pair is scaled back to absolute values and passed
        /// to lpbACapacity with c_x null, which selects its edge-distance branch. The pair with the
        /// highest capacity is returned in absolute units, and the first one wins on ties.
        /// </summary>
        internal static (double, double) localStaggering(Geometry g, double l, double h, int n_c, List<double> sxos, List<double> sxs)
        {
            List<double> caps = new List<double>();
            for (int i = 0; i < sxos.Count; i++)
            {
                double sxO = sxos[i];
                double sx = sxs[i];
                double sxOAbs = sxO * g.y;
                double sxAbs = sx * g.y;
                caps.Add(Capacity.lpbACapacity(g, l, h, n_c, null, sxOAbs, sxAbs));
            }
            if (caps.Count == 0)
            {
                return (double.NaN, double.NaN);
            }
            int maxIndex = caps.IndexOf(caps.Max());
            return (g.y * sxos[maxIndex], g.y * sxs[maxIndex]);
        }
    }
}
