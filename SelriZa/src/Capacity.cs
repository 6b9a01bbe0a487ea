/*
 * Estimates the buckling capacity of a perforated plate. predictedCapacity first classifies the
 * local buckling mode from the perforation layout, using a decision tree and, for LPB layouts with
 * several columns, an embedded ONNX classifier. It then applies the matching fitted formula, each
 * of which reduces the unperforated elastic capacity. LPB cases take the smaller of their own
 * formula and a lattice-column estimate. The LPB-A plateau and turning point come from a Newton
 * search on the same fitted curve, and BestCentre also calls the LPB-A formula directly.
 */
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelriZa
{
    internal static class Capacity
    {
        internal static double predictedCapacity(Geometry G, double l, double h, int n_c, int n_r, double[] c_x, double[] c_y)
        {

            ModeBuckle mode = localBucklingMode(G, l, h, n_c, n_r, c_x, c_y);
            double cap;
            // More than one row always uses the multi-row formula, whatever the mode. A single row
            // in WPB, INT or USB uses the eccentricity formula. LPB_B takes the smaller of its own
            // formula and the lattice estimate, and every other mode compares the LPB-A formula
            // with the lattice estimate.
            if (n_r > 1)
            {
                cap = _multiRowCapacity(G, l, h, n_c, n_r, c_y);
            }
            else if (n_r == 1 && (mode == ModeBuckle.WPB || mode == ModeBuckle.INT || mode == ModeBuckle.USB))
            {
                cap = _singleRowCapacity(G, l, h, c_x, c_y);
            }
            else if (mode == ModeBuckle.LPB_B)
            {
                double capLPBb = _lpbBCapacity(G, l, c_x);
                double capLattice = _latticeCapacity(G, l, h, c_x, c_y, n_c);
                cap = Math.Min(capLPBb, capLattice);
            }
            else
            {
                double capLPBa = lpbACapacity(G, l, h, n_c, c_x);
                double capLattice = _latticeCapacity(G, l, h, c_x, c_y, n_c);
                cap = Math.Min(capLPBa, capLattice);
            }
            return cap;
        }


        internal static double unperforatedCapacity(Geometry G)
        {
            double flexuralRigidity = G.D;
            int m = G.m; //there are formulae that take into account that dependency, but it alters the capacity's shape and conservatism! My challenge!!!
            // This is the plate Euler factor for m half-waves. A square plate with m = 1 gives (1
            // + 1)² = 4, so the capacity is 4π²D/y².
            double eulerFactor = Math.Pow((G.y * m / G.x + G.x / (m * G.y)), 2);
            double capElasticByApproximation = flexuralRigidity * Math.Pow(Math.PI, 2) / Math.Pow(G.y, 2) * eulerFactor;
            return capElasticByApproximation;
        }

        internal static ModeBuckle localBucklingMode(Geometry G, double l, double h, int n_c, int n_r, double[] c_x, double[] c_y)
        {
            int n_h = n_c * n_r;
            // Aratio is the total perforation area divided by the plate area. Below 0.014 the mode
            // is WPB regardless of layout; for example, two 50 by 50 holes in a 1000 by 1000 plate
            // give 0.005.
            double Aratio = n_h * l * h / (G.x * G.y);

            double ecc_x = PerforationArrangement.eccX(G.x, c_x);
            double ecc_y = PerforationArrangement.eccY(G.y, c_y);
            (double[] x_perfStarts, double[] x_perfEnds) = PerforationArrangement.xCoords(l, c_x);
            (double[] Y_Starts, double[] Y_Ends) = PerforationArrangement.yCoords(h, c_y);


            ModeBuckle mode = ModeBuckle.Default;
            if (Aratio < 0.014)
            {
                mode = ModeBuckle.WPB;

            }
            else
            {
                // One row of perforations
                if (n_r == 1)
                {

                    // First column in the classifier across a variety of Y-Shapes
                    if (l / h <= 1)
                    {
                        // LPB is reached only inside this branch, that is, for a single row with
                        // l/h ≤ 1 and h/y ≥ 0.6. The LPB type refinement further down depends on
                        // this path.
                        if (h / G.y < 0.6)
                        {
                            // Second column in the classifier across a variety of Y-Shapes
                            if (ecc_x <= 0.15)
                            {
                                mode = ModeBuckle.WPB;
                            }
                            else
                            {
                                mode = ModeBuckle.INT;
                            }
                        }
                        else
                        {
                            // First column in the classifier across a variety of Y-Shapes
                            if (ecc_y <= 0.05)
                            {
                                mode = ModeBuckle.LPB;
                            }
                            else
                            {
                                if (l * ecc_y / G.y <= 0.02)
                                {
                                    if (ecc_y < 0.1)
                                    {
                                        mode = ModeBuckle.LPB;
                                    }
                                    else
                                    {
                                        if (h / G.y >= 0.6)
                                        {
                                            mode = ModeBuckle.INT;
                                        }
                                        else
                                        {
                                            mode = ModeBuckle.WPB;
                                        }
                                    }
                                }
                                else
                                {
                                    mode = ModeBuckle.USB;
                                }
                            }
                        }
                    }
                    else
                    {
                        // When l exceeds h, USB needs both a large height-weighted y-eccentricity
                        // and a perforation area of at least 3% of the plate; anything else is
                        // INT.
                        if (h * ecc_y / G.y >= 0.27)
                        {
                            if (h * l / (G.y * G.x) >= 0.03)
                            {
                                mode = ModeBuckle.USB;
                            }
                            else
                            {
                                mode = ModeBuckle.INT;
                            }
                        }
                        else
                        {
                            mode = ModeBuckle.INT;
                        }
                    }
                }
                else
                { //More than 1 row of perforations
                    // spaceyy is the gap between the first two rows and space0y is the smaller
                    // edge margin. Both index position 1, so c_y needs at least two entries here.
                    double spaceyy = Y_Starts[1] - Y_Ends[0];
                    double space0y = Math.Min(G.y - Y_Ends[Y_Ends.Length - 1], Y_Starts[0]);

                    if (l / h <= 1)
                    {
                        if (ecc_x <= 0.15)
                        {
                            mode = ModeBuckle.WPB;
                        }
                        else
                        {
                            mode = ModeBuckle.INT;
                        }
                    }
                    else
                    {
                        if (l / spaceyy > 1)
                        {
                            // ESB needs l to exceed both the margin left on the far side of the
                            // rows and the smaller edge margin; otherwise the mode is INT.
                            double s_yn = l / (G.y - space0y - n_r * h - (n_r - 1) * spaceyy);
                            double sy0 = l / (space0y);
                            if (Math.Min(s_yn, sy0) > 1)
                            {
                                mode = ModeBuckle.ESB;
                            }
                            else
                            {
                                mode = ModeBuckle.INT;
                            }
                        }
                        else
                        {
                            if (ecc_x <= 0.15)
                            {
                                mode = ModeBuckle.WPB;
                            }
                            else
                            {
                                mode = ModeBuckle.INT;
                            }
                        }
                    }
                }
                // Now, once identidied the LPB mode, we have to indentify if it is type A, B or C.
                if (mode == ModeBuckle.LPB)
                {
                    // It is defined by the shape of the perforation, we need to use SVM model!!
                    if (n_c > 1)
                    {
                        // sx_nsn is the gap between the first two columns and is one of the four
                        // classifier features.
                        double sx_nsn = x_perfStarts[1] - x_perfEnds[0];

                        // Load the embedded Onnx model
                        // Create an inference session
                        byte[] onnxBytes = Properties.Resources._20251030_SVM_Type_Classifier;
                        // A new inference session is built on every call that reaches this branch,
                        // and disposed when the branch ends.
                        using var session = new InferenceSession(onnxBytes);
                        // Get input/output names
                        string inputName = session.InputMetadata.Keys.First();
                        string outputName = session.OutputMetadata.Keys.First();

                        int[] labels_Name = { 1, 2, 3, 4 };
                        // Create input tensor, first we need to seek for the values to evaluate the support vector machine
                        double[] input_data = { Math.Min(G.x - x_perfEnds[x_perfEnds.Length - 1], x_perfStarts[0]) / G.y,
                            Math.Max(G.x - x_perfEnds[x_perfEnds.Length - 1], x_perfStarts[0]) / G.y,
                            sx_nsn / G.y, h / G.y };
                        // The features, in order, are the smaller and the larger x-edge distance,
                        // the first column gap and the perforation height, each divided by y. They
                        // are shaped as a single 1 by 4 row.
                        Memory<double> data_mem = new Memory<double>(input_data);
                        var input_tensor = new DenseTensor<double>(data_mem, dimensions: new[] { 1, 4 });

                        // Create input container
                        var inputs = new List<NamedOnnxValue>
                        {
                            NamedOnnxValue.CreateFromTensor(inputName, input_tensor)
                        };

                        // Run inference
                        using (var results = session.Run(inputs))
                        {
                            var outputTensor = results.First(r => r.Name == outputName).AsTensor<long>();
                            long[] output_data = outputTensor.ToArray();
                            //Create label vector, as SVM returns IDXs on labels
                            int idx_label = (int)output_data[0];
                            int outputValue = labels_Name[idx_label];
                            if (outputValue == 1)
                            { mode = ModeBuckle.LPB_A; }
                            else if (outputValue == 2)
                            { mode = ModeBuckle.LPB_B; }
                            else if (outputValue == 3)
                            { mode = ModeBuckle.LPB_C; }
                            else if (outputValue == 4)
                            { mode = ModeBuckle.LPB_USB; }
                        }
                    }
                    else
                    {
                        // A single column has no column gap to feed the classifier and is taken as
                        // LPB_A.
                        mode = ModeBuckle.LPB_A;
                    }
                }
            }
            return mode;
        }

        /// <summary>
        /// The edge distances come from one of two sources. With c_x given and no x or s, they are
        /// measured from the actual first start and last end. Otherwise x is the absolute left edge
        /// distance, s is the column spacing, and the right edge distance is whatever remains. In
        /// that second path both must be non-null, because casting a null double? throws
        /// InvalidOperationException.
        /// </summary>
        internal static double lpbACapacity(Geometry G, double l, double h, int n_c, double[] c_x, double? x = null, double? s = null)
        {
            double capByStrength = unperforatedCapacity(G);
            double height_ratio = h / G.y;
            Tuple<double, double> XandYcaps = _turningPoint(height_ratio);

            double sx_0L, sx_0R, minbeta;

            if (x == null && s == null && c_x != null)
            {
                (double[] x_starts, double[] x_ends) = PerforationArrangement.xCoords(l, c_x);
                sx_0L = (x_starts[0] - 0) / G.y;
                sx_0R = (G.x - x_ends[n_c - 1]) / G.y;
                minbeta = XandYcaps.Item1;
            }
            else
            {
                sx_0L = (double)x / G.y;
                // For example, x = 1000, three columns of 100, s = 250 and a left edge of 100
                // leave a right edge of 100 before the division by y.
                sx_0R = (G.x - n_c * l - (n_c - 1) * (double)s - (double)x) / G.y;
                minbeta = XandYcaps.Item1;
            }

            // We assume this method applies for th and hr cover the middle range as the asymptotical changes are managed through a buckling mode classifier
            double XCoef25 = 66.667 * Math.Pow(height_ratio, 3) - 145 * Math.Pow(height_ratio, 2) + 106.83 * height_ratio - 26.3;
            // These are the same cubic coefficients as in aspectCoefficients and _turningPoint,
            // evaluated at h/y.
            double XCoef50 = -50 * Math.Pow(height_ratio, 3) + 125 * Math.Pow(height_ratio, 2) - 102 * height_ratio + 28;
            double XCoef75 = -91.667 * Math.Pow(height_ratio, 3) + 207.5 * Math.Pow(height_ratio, 2) - 157.83 * height_ratio + 40.8;

            double lpbLR;
            // Each edge distance below the turning point minbeta follows the fitted curve with Iso
            // = XCoef50 times the distance. At or beyond minbeta, the curve maximum from
            // _turningPoint is used as a plateau. The smaller side governs, and a negative result
            // also falls back to the plateau.
            if (sx_0L < minbeta)
            {
                lpbLR = XCoef25 * (-0.68 * Math.Pow(XCoef50 * sx_0L, 2) + 3.6 * (XCoef50 * sx_0L) + 0.43 - Math.Log(17.62 * Math.Pow(XCoef50 * sx_0L, 2) - 10 * (XCoef50 * sx_0L) + 1.51))
                    + XCoef75 * (-0.13 * Math.Pow(XCoef50 * sx_0L, 2) + 1.94 * (XCoef50 * sx_0L) + 0.78 - Math.Log(6.9 * Math.Pow(XCoef50 * sx_0L, 2) - 4.57 * (XCoef50 * sx_0L) + 1.95));
            }
            else
            {
                lpbLR = XandYcaps.Item2;
            }

            double lpbRR;
            if (sx_0R < minbeta)
            {
                lpbRR = XCoef25 * (-0.68 * Math.Pow(XCoef50 * sx_0R, 2) + 3.6 * (XCoef50 * sx_0R) + 0.43 - Math.Log(17.62 * Math.Pow(XCoef50 * sx_0R, 2) - 10 * (XCoef50 * sx_0R) + 1.51))
                   + XCoef75 * (-0.13 * Math.Pow(XCoef50 * sx_0R, 2) + 1.94 * (XCoef50 * sx_0R) + 0.78 - Math.Log(6.9 * Math.Pow(XCoef50 * sx_0R, 2) - 4.57 * (XCoef50 * sx_0R) + 1.95));
            }
            else
            {
                lpbRR = XandYcaps.Item2;
            }
            double beta_Lattice = Math.Min(lpbLR, lpbRR) < 0 ? XandYcaps.Item2 : Math.Min(lpbLR, lpbRR);
            double cap_LPBa = capByStrength * beta_Lattice;
            return cap_LPBa;
        }

        private static double _multiRowCapacity(Geometry G, double l, double h, int n_c, int n_r, double[] c_y)
        {
            int n_h = n_r * n_c;
            double Aratio = n_h * l * h / (G.x * G.y);
            (double[] Y_Starts, double[] Y_Ends) = PerforationArrangement.yCoords(h, c_y);
            double space_0y = Math.Min(G.y - Y_Ends[Y_Ends.Length - 1], Y_Starts[0]);
            double capByStrength = unperforatedCapacity(G);
            // lambdaGtL grows with the area ratio and also as the edge margin and perforation
            // height shrink, since those enter with negative exponents. The capacity falls
            // exponentially in it, and doubling Aratio doubles lambdaGtL.
            double lambdaGtL = Aratio * (Math.Pow(space_0y / G.y, -0.407) + Math.Pow(h / G.y, -0.274) + Math.Pow(l / G.x, 0.452));
            double capPredByGandL = capByStrength * Math.Exp(-0.714 * lambdaGtL);
            return capPredByGandL;
        }

        private static double _singleRowCapacity(Geometry G, double l, double h, double[] c_x, double[] c_y)
        {
            double eccX = Math.Abs(PerforationArrangement.eccX(G.x, c_x));
            double eccY = Math.Abs(PerforationArrangement.eccY(G.y, c_y));
            double capByStrength = unperforatedCapacity(G);
            // Because of the 35.3 power, the first term matters only when eccX + h/y approaches 1;
            // at 0.9 it is about 0.024. Otherwise the eccY and length terms set lambdaGtL, and the
            // power of 1 on their sum leaves it unchanged.
            double lambdaGtL = Math.Pow(Math.Pow(eccX + h / G.y, 35.3) + Math.Pow(Math.Pow(eccY, 1.08) + Math.Pow((l / G.x), 0.561), 1), 2.28);
            double capPredByGandL = capByStrength * Math.Exp(-1.58 * lambdaGtL);
            return capPredByGandL;
        }

        /// <summary>
        /// Computes the first derivative in x of the fitted LPB-A curve, with Iso = B·x and with A
        /// and C weighting its two parts. _turningPoint divides it by _df_2 to take Newton steps.
        /// </summary>
        private static double _df_1(double x, double A, double B, double C)
        {
            double g = B * x;

            // df/dx = A * d(-0.68*Iso^2 + 3.6*Iso + 0.43 - Log(17.62*Iso^2 - 10*Iso + 1.51)) + C * d(-0.13*Iso^2 + 1.94*Iso + 0.78 - Log(6.9*Iso^2 - 4.57*Iso + 1.95))
            double d1 = (-1.36 * g + 3.6) * B;
            double d2 = ((35.24 * g - 10) * B) / (17.62 * Math.Pow(g, 2) - 10 * g + 1.51);
            double d3 = (-0.26 * g + 1.94) * B;
            double d4 = ((13.8 * g - 4.57) * B) / (6.9 * Math.Pow(g, 2) - 4.57 * g + 1.95);

            return A * (d1 - d2) + C * (d3 - d4);
        }

        private static double _df_2(double x, double A, double B, double C)
        {
            double g = B * x;

            // d2f/dx2 of the same expression as _df_1
            double d1 = -1.36 * Math.Pow(B, 2);
            double d2 = ((35.24 * Math.Pow(B, 2) * (17.62 * Math.Pow(g, 2) - 10 * g + 1.51)) - Math.Pow((35.24 * x * Math.Pow(B, 2) - 10 * B), 2)) / Math.Pow((17.62 * Math.Pow(g, 2) - 10 * g + 1.51), 2);
            double d3 = -0.26 * Math.Pow(B, 2);
            double d4 = ((13.8 * Math.Pow(B, 2) * (6.9 * Math.Pow(g, 2) - 4.57 * g + 1.95)) - Math.Pow((13.8 * x * Math.Pow(B, 2) - 4.57 * B), 2)) / Math.Pow((6.9 * Math.Pow(g, 2) - 4.57 * g + 1.95), 2);

            return A * (d1 - d2) + C * (d3 - d4);
        }

        /// <summary>
        /// Returns a²/(b·ln(x)^c + a²), because (1/a)·a³ = a². With n = 2 and x = 1000, ln x ≈ 6.91
        /// and the result is about 5.95/(176 + 5.95) ≈ 0.033. At x = 1 the log is zero and the
        /// result is 1.
        /// </summary>
        private static double _HNUM(int n, double x)
        {
            double a, b, c;

            if (n == 2)
            {
                a = 2.44;     //H(2) = 1 / 0.41 = 2.44
                b = 0.0112;   //H(2) = 1 / 89.29 = 0.0112
                c = 5.0;      // Sensitivity of H(n) at n = 2 for x = 1000. (h / s = 0)
            }
            else
            {
                a = 1.0 / (0.184 * Math.Pow(n - 2.649, 2));   //this is Inverted equation (6) paper for a
                b = 1.0 / (0.218 * Math.Pow(n - 2.894, 2));   //this is Eq 6 paper for b"
                c = 2.5;      // Rate of the decay of H(n).
            }

            return (1 / a) * (Math.Pow(a, 3) / (b * Math.Pow(Math.Log(x), c) + Math.Pow(a, 2)));
        }

        /// <summary>
        /// Returns the smallest m ≥ 1 for which sx/b is below 0.45 + √(m(m+1)). With sx/b = 2, m =
        /// 1 gives a threshold of 1.86 and is passed, and the loop stops at m = 2 with 2.90.
        /// </summary>
        private static int _mFinder(double sx, double b)
        {
            double ratio = sx / b;
            // Find m for which σ_cr,l is the minimum
            int m = 1;
            while (ratio >= 0.45 + Math.Sqrt(m * (m + 1)))
            {
                m += 1;
            }
            return m;
        }

        /// <summary>
        /// Treats the strip between the plate edge and the nearest perforation row as a column of
        /// depth space_0y. Its effective length is Kpl times the perforation span b_latt. The Euler
        /// stress is scaled by the unperforated fraction of y and divided by the factor H for the
        /// column gap.
        /// </summary>
        private static double _latticeCapacity(Geometry G, double l, double h, double[] c_x, double[] c_y, int n_c)
        {
            (double[] x_perfStarts, double[] x_perfEnds) = PerforationArrangement.xCoords(l, c_x);
            (double[] y_perfStarts, double[] y_perfEnds) = PerforationArrangement.yCoords(h, c_y);


            double space_0y = Math.Min(G.y - y_perfEnds[y_perfEnds.Length - 1], y_perfStarts[0]);
            double b_latt = x_perfEnds.Max() - x_perfStarts.Min();
            // With one column there is no gap, so Cuv is 0.
            double Cuv = n_c > 1 ? x_perfStarts[1] - x_perfEnds[0] : 0;
            double inertia = G.t * Math.Pow(space_0y, 3) / 12;
            double Kpl = 0.523; //k_pl is a subjective factor; a recommended value to slightly conservatively is 0.523

            double sigma_cr = G.E * inertia * Math.Pow(Math.PI, 2) / (space_0y * Math.Pow(Kpl * b_latt, 2));
            double tau_cr = sigma_cr * (1 - h / G.y) * G.y;
            double H_Cuv = G.n_c > 1 ? _HNUM(n_c, Cuv) : 1;

            double capPredByL = tau_cr / (H_Cuv * G.y);
            return capPredByL;
        }

        private static double _lpbBCapacity(Geometry G, double l, double[] c_x)
        {
            double capByStrength = unperforatedCapacity(G);
            (double[] x_perfStarts, double[] x_perfEnds) = PerforationArrangement.xCoords(l, c_x);
            // Index 1 requires at least two columns; LPB_B is assigned only when n_c > 1.
            double sLR = x_perfStarts[1] - x_perfEnds[0];

            double cap_LPBb = capByStrength * _kRatio(sLR, G.y);

            return cap_LPBb;
        }

        private static double _kRatio(double sx, double b)
        {
            int m = _mFinder(sx, b);
            // With sx/b = 2 and m = 2, X = 2/1.55 + 1.55/2 ≈ 2.07 and kRatio = 2.07^0.9 − 0.8 ≈
            // 1.12.
            double X = m / (sx / b - 0.45) + (sx / b - 0.45) / m;
            double kRatio = Math.Pow(X, 0.9) - 0.8;
            return kRatio;
        }

        private static Tuple<double, double> _turningPoint(double hr)
        {
            // Solve for the roots of the formula
            double Coef25 = 66.667 * Math.Pow(hr, 3) - 145 * Math.Pow(hr, 2) + 106.83 * hr - 26.3;
            double Coef50 = -50 * Math.Pow(hr, 3) + 125 * Math.Pow(hr, 2) - 102 * hr + 28;
            double Coef75 = -91.667 * Math.Pow(hr, 3) + 207.5 * Math.Pow(hr, 2) - 157.83 * hr + 40.8;

            List<double> solutions = new List<double>();
            // Builds 40 Newton starting points spaced evenly from 2.0 to 5.0. Each run takes a
            // fixed 100 steps with no convergence test.
            double[] solCollection = (from i in Enumerable.Range(0, 40)
                                      select 2.0 + i * 3.0 / 39).ToArray();

            foreach (var sol in solCollection)
            {
                double k = sol;
                for (int iter = 0; iter < 100; iter++)
                {
                    k -= _df_1(k, Coef25, Coef50, Coef75) / _df_2(k, Coef25, Coef50, Coef75);
                }
                solutions.Add(k);
            }

            // We want solutions within [1, 2.5]
            double beta = solutions.Distinct().FirstOrDefault(v => v >= 1 && v <= 2.5);

            // Compute maximum capacity
            double beta_H = Coef50 * beta;
            double Max_cap = Coef25 * (-0.68 * Math.Pow(beta_H, 2) + 3.6 * beta_H + 0.43 - Math.Log(17.62 * Math.Pow(beta_H, 2) - 10 * beta_H + 1.51))
                           + Coef75 * (-0.13 * Math.Pow(beta_H, 2) + 1.94 * beta_H + 0.78 - Math.Log(6.9 * Math.Pow(beta_H, 2) - 4.57 * beta_H + 1.95));

            // Item1 is the turning point that lpbACapacity uses as minbeta, and Item2 is the curve
            // value there, which it uses as the plateau.
            return new Tuple<double, double>(beta, Max_cap);
        }
    }
}
