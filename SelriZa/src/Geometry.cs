/*
 * Models a rectangular perforated plate and runs one step of a randomized search over its hole
 * layout. Geometry carries plate size, material, hole size, counts, centres and a per-step
 * history, and scores a layout through Capacity as a capacity and an efficiency. PerforationStep
 * draws shape rules at random, and ShapeRuleSelector turns each rule into a RuleScheme through
 * BestCentre placement and RoundAR rounding, then writes it into the same Geometry in place. A
 * worse layout may still pass through Annealing, and a rejected one is restored field by field.
 * Before step n > 0 runs, the caller must have stored step n-1's OptimizationResult in history.
 */
using Microsoft.ML.OnnxRuntime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelriZa
{
    public class Geometry
    {
        /// <summary>
        /// Takes plate extents x and y, thickness t, E and v (used in D), target hole ratio r, hole
        /// length l and height h, column and row counts, and the centre lists. The lists are copied
        /// into fresh arrays, so later edits to the caller's lists do not reach this geometry, and
        /// history starts empty.
        /// </summary>
        public Geometry(double _x, double _y, //geometry
                        double _t, double _E, double _v, //material
                        double _r, double _l, double _h, int _n_c, int _n_r, List<double> _c_x, List<double> _c_y)
        {
            x = _x;
            y = _y;
            t = _t;
            E = _E;
            v = _v;
            r = _r;
            l = _l;
            h = _h;
            n_c = _n_c;
            n_r = _n_r;
            c_x = _c_x.ToArray();
            c_y = _c_y.ToArray();
            history = new Dictionary<int, OptimizationResult>();
        }

        /// <summary>
        /// Makes an independent layout copy: the centre arrays are copied element by element, so
        /// rule updates on one geometry do not move the other's holes. History gets a new
        /// dictionary, but its OptimizationResult entries are the same objects as in the source.
        /// </summary>
        public Geometry(Geometry geometry_to_copy)
        {
            x = geometry_to_copy.x;
            y = geometry_to_copy.y;
            t = geometry_to_copy.t;
            E = geometry_to_copy.E;
            v = geometry_to_copy.v;
            r = geometry_to_copy.r;
            l = geometry_to_copy.l;
            h = geometry_to_copy.h;
            n_c = geometry_to_copy.n_c;
            n_r = geometry_to_copy.n_r;
            c_x = new double[geometry_to_copy.c_x.Length];
            foreach (var centre in geometry_to_copy.c_x.Select((value, index) => new { value, index }))
            {
                c_x[centre.index] = centre.value;
            }
            c_y = new double[geometry_to_copy.c_y.Length];
            foreach (var centre in geometry_to_copy.c_y.Select((value, index) => new { value, index }))
            {
                c_y[centre.index] = centre.value;
            }
            history = new Dictionary<int, OptimizationResult>();
            foreach (KeyValuePair<int,OptimizationResult> entry in geometry_to_copy.history)
            {
                history.Add(entry.Key, entry.Value);
            }
        }
        /// <summary>
        /// Plate extents; holes are placed within them and A multiplies them.
        /// </summary>
        public double x { get; set; }
        public double y { get; set; }
        public double t { get; set; }
        public double E { get; set; }
        public double v { get; set; }
        /// <summary>
        /// Target length-to-height ratio of each hole: shrink and grow derive the new height as
        /// length / r, and RoundAR keeps results within 2.5% of it.
        /// </summary>
        public double r { get; set; }
        /// <summary>
        /// l and h are the one size shared by every hole; n_c and n_r count columns and rows, so
        /// there are n_c * n_r holes.
        /// </summary>
        public double l { get; set; }
        public double h { get; set; }
        public int n_c { get; set; }
        public int n_r { get; set; }
        /// <summary>
        /// One x centre per column and one y centre per row; updateGeometry replaces these arrays
        /// rather than editing their elements.
        /// </summary>
        public double[] c_x { get; set; }
        public double[] c_y { get; set; }
        /// <summary>
        /// Per-step results keyed by step index. StepForwards reads entry step - 1 but never writes
        /// here.
        /// </summary>
        public Dictionary<int,OptimizationResult> history { get; set; }
        /// <summary>
        /// Plate bending stiffness E t^3 / (12 (1 - v^2)); for example E = 200000, t = 2, v = 0.3
        /// gives 1600000 / 10.92 ≈ 146520.
        /// </summary>
        public double D { get { return E * Math.Pow(t, 3) / (12 * (1 - Math.Pow(v, 2))); } }
        /// <summary>
        /// Gross plate area, used as A_c in the efficiency.
        /// </summary>
        public double A { get { return x * y; } }
        /// <summary>
        /// Picks a count from the plate ratio x / y and rebuilds its table on each read. Threshold
        /// rl[i-1] simplifies to sqrt(i (i + 1)), giving 1.414, 2.449, 3.464 and so on. m is one
        /// more than the number of thresholds strictly below x / y, capped at 29. For x / y = 2
        /// only 1.414 is exceeded, so m = 2; for x / y = 1 none is, so m = 1.
        /// </summary>
        public int m { get { List<double> rl = new List<double>();
                int m;
                for (int i = 1; i < 30; i++)
                {
                    rl.Add(Math.Sqrt(1 / (1 / (double)i - 1 / ((double)i + 1))));
                }
                m = 1;
                while (x / y > rl[m - 1] && m < rl.Count) { m++; }
                return m;
            } 
        }
        /// <summary>
        /// Applies a rule's result in place. A null scheme, which the builders return when a change
        /// breaks a constraint or placement fails, leaves every field as it was. r, x, y, material
        /// and history are never touched.
        /// </summary>
        internal void updateGeometry(RuleScheme updateValues) 
        {
            if (updateValues == null) return;
            l = updateValues.length;
            h = updateValues.height;
            n_r = updateValues.noRows;
            n_c = updateValues.noCols;
            // The arrays are taken as given; RuleScheme's constructor already copied them, so they
            // are not shared with BestCentre or RoundAR output.
            c_x = updateValues.centresX;
            c_y = updateValues.centresY;
        }
        /// <summary>
        /// Returns (capacity, efficiency) for G's current holes. The perforated capacity comes from
        /// Capacity.predictedCapacity, and _efficiencySelection then relates it to
        /// Capacity.unperforatedCapacity.
        /// </summary>
        public static (double, double) PredictedValues(Geometry G, EfficiencyMode efficiency_mode, int k)
        {
            double P_h = Capacity.predictedCapacity(G, G.l, G.h, G.n_c, G.n_r, G.c_x, G.c_y);
            double Q_h = G._efficiencySelection(k, P_h, efficiency_mode);
            return (P_h, Q_h);
        }
        /// <summary>
        /// Efficiency is P_h / P_c times gross over net area. Example: a 100 x 50 plate (A_c =
        /// 5000) with 2 x 3 holes of 10 x 5 (A_h = 300) and P_h / P_c = 0.9 gives 5000 / 4700 * 0.9
        /// ≈ 0.957. If A_h equals A_c, the area factor becomes infinite under double arithmetic.
        /// </summary>
        private double _efficiencySelection(int k, double P_h, EfficiencyMode mode)
        {
            double A_c = A;
            int noHoles = n_r * n_c;
            double A_h = noHoles * l * h;
            double P_c = Capacity.unperforatedCapacity(this);
            switch (mode) 
            {
                case EfficiencyMode.Default:
                    return (A_c / (A_c - A_h)) * (P_h / P_c);
                // Modes A and B further multiply by the logistic factor 1 / (1 + e^(k - n)), with
                // n the column count for A and the row count for B. The factor is 0.5 at n = k,
                // about 0.88 at n = k + 2 and about 0.12 at n = k - 2, so layouts with fewer than
                // k columns or rows score lower.
                case EfficiencyMode.EfficiencyA:
                    return (A_c / (A_c - A_h)) * (P_h / P_c) * (1 / (1 + Math.Exp(k - n_c)));
                case EfficiencyMode.EfficiencyB:
                    return (A_c / (A_c - A_h)) * (P_h / P_c) * (1 / (1 + Math.Exp(k - n_r)));
                // Any unlisted mode falls back to the Default formula.
                default:
                    return (A_c / (A_c - A_h)) * (P_h / P_c);
            }
        }
        /// <summary>
        /// Builds a multi-line summary for display; the last line reports how many step results
        /// history holds.
        /// </summary>
        public override string ToString()
        {
            string msg = $"Initial perforated plate geometry ({this.x}mm X {this.y}mm):\n";
            msg += $"Young's Modulus: {this.E} MPa,\n";
            msg += $"Poisson's Ratio: {this.v},\n";
            msg += $"Hole Aspect Ratio: {this.r},\n";
            msg += $"Initial # Columns: {this.n_c} perforated at {this.E}mm,\n";
            msg += $"Initial # Rows: {this.n_r}\n";
            msg += $"Hole Length: {this.l} mm,\n";
            msg += $"Hole Height: {this.h} mm.\n";
            msg += $"History count: {history.Count}";
            return msg;
        }
    }

    /// <summary>
    /// Holds a geometry and a working copy of the rule list for StepForwards, which changes that
    /// geometry in place. Rules it drops stay dropped for later calls on the same object, while the
    /// caller's list is untouched.
    /// </summary>
    public class PerforationStep
    {
        /// <summary>
        /// The cooling schedule, alpha, t and the Random are passed unchanged to Annealing; the
        /// same Random also chooses which rule to try.
        /// </summary>
        public PerforationStep(Geometry geometry, Constraints constraints,
                               List<ShapeRuleName> rules, CoolingSchedule function, double alpha, double t, Random random) 
        {
            _geometry = geometry;
            _constraints = constraints;
            _rules = rules.Select(r => r).ToList();
            _function = function;
            _alpha = alpha;
            _T = t;
            _random = random;
        }
        private Geometry _geometry { get; set; }
        private Constraints _constraints { get; set; }
        private List<ShapeRuleName> _rules { get; set; }
        private CoolingSchedule _function { get; set; }
        private double _alpha { get; set; }
        private double _T { get; set; }
        private Random _random { get; set; }
        /// <summary>
        /// Tries rules in random order until one is accepted or none remain, then reports the
        /// outcome. The baseline (capacity, efficiency, hole size, counts, centres, last rule)
        /// comes from the live geometry at step 0 and otherwise from history[step - 1], which must
        /// exist or the dictionary lookup throws. The returned result is not added to history here.
        /// </summary>
        public OptimizationResult StepForwards(int step, EfficiencyMode efficiency_mode, int k)
        {
            // NaN and -1 mark baseline values not yet filled; both branches below set them, except
            // that at step 0 the last rule stays Default.
            double P_h = double.NaN;
            double Q_h = double.NaN;
            double h_l = double.NaN;
            double h_h = double.NaN;
            int h_nr = -1;
            int h_nc = -1;
            double[] h_cx = null;
            double[] h_cy = null;
            ShapeRuleName h_rule = ShapeRuleName.Default;
            if (step == 0)
            {
                (P_h, Q_h) = Geometry.PredictedValues(_geometry, efficiency_mode, k);
                h_l = _geometry.l;
                h_h = _geometry.h;
                h_nr = _geometry.n_r;
                h_nc = _geometry.n_c;
                // h_cx and h_cy hold the geometry's own arrays, not copies, which matters for the
                // reference comparison below.
                h_cx = _geometry.c_x;
                h_cy = _geometry.c_y;
            }
            else 
            {
                // Resumes from the recorded result rather than recomputing capacity, so a new
                // layout must beat the efficiency stored for step - 1.
                OptimizationResult ort = _geometry.history[step - 1];
                P_h = ort.PredictedCapacity;
                Q_h = ort.Efficiency;
                h_l = ort.HoleLength;
                h_h = ort.HoleHeight;
                h_nr = ort.NRows;
                h_nc = ort.NCols;
                h_cx = ort.XCentres;
                h_cy = ort.YCentres;
                h_rule = ort.Rule;
            }

            // Shrink is dropped once the hole is at or below the minimum area or height, since
            // another 10% cut would break the constraint, and right after a grow. The removal lasts
            // for this step object's rule list, not just this pass.
            if (h_l * h_h <= _constraints.A_min || h_h <= _constraints.h_min || h_rule == ShapeRuleName.G)
            {
                if (_rules.Contains(ShapeRuleName.S)) { _rules.Remove(ShapeRuleName.S); }
            }
            // Grow is dropped once the hole spans the plate less twice the edge offset in either
            // direction (s_x_o along x, s_y_o along y), and right after a shrink.
            if (h_l >= _geometry.x - 2 * _constraints.s_x_o || h_h >= _geometry.y - 2 * _constraints.s_y_o || h_rule == ShapeRuleName.S)
            {
                if (_rules.Contains(ShapeRuleName.G)) { _rules.Remove(ShapeRuleName.G); }
            }
            // done becomes true once a layout is accepted. triedRules collects every rule
            // discarded in this call, in the order dropped.
            bool done = false;
            List<ShapeRuleName> triedRules = new List<ShapeRuleName>();
            ShapeRuleName rule = ShapeRuleName.Default;
            double P_new = P_h;
            double Q_new = Q_h;
            // Each pass either accepts a rule or removes one from _rules, so the loop runs at most
            // as many times as the list has entries. If _rules starts empty, the result reports
            // rule Default with nothing tried.
            while (!done && _rules.Count != 0)
            {
                // Random.Next(n) returns 0 to n - 1, so every remaining entry is equally likely.
                int dr = _random.Next(_rules.Count);
                rule = _rules[dr];
                // The selector writes into the very geometry object it is given and returns it, so
                // _geometry is changed here even if the rule is later rejected.
                ShapeRuleSelector shapeTransform = new ShapeRuleSelector(_geometry, _constraints);
                _geometry = shapeTransform.RuleSelection(rule);
                // Arrays are compared as references, so this holds only when the geometry still
                // carries the exact arrays captured as the baseline. An applied rule always
                // installs fresh copies from RuleScheme and never counts as unchanged. An
                // unchanged layout is dropped without scoring or annealing.
                bool same = _geometry.l == h_l && 
                            _geometry.h == h_h && 
                            _geometry.n_r == h_nr && 
                            _geometry.n_c == h_nc &&
                            _geometry.c_x == h_cx &&
                            _geometry.c_y == h_cy;
                if (same)
                {
                    triedRules.Add(rule);
                    _rules.Remove(rule);
                    continue;
                }
                (P_new, Q_new) = Geometry.PredictedValues(_geometry, efficiency_mode, k);
                // Only a strict gain in efficiency is accepted outright; an equal or lower
                // efficiency goes to the annealing test.
                if (Q_new > Q_h)
                {
                    done = true;
                }
                else
                {
                    // Whether a non-improving layout passes is decided inside Annealing from these
                    // inputs; this method only reads its yes or no.
                    Annealing anneal = new Annealing(Q_h, Q_new, step, _function, _alpha, _T, _random);
                    done = anneal.acceptance();
                    if (!done)
                    {
                        triedRules.Add(rule);
                        _rules.Remove(rule);
                        // Rejection restores every field a rule can change, so the next rule
                        // starts from the baseline layout rather than the rejected one.
                        _geometry.l = h_l;
                        _geometry.h = h_h;
                        _geometry.n_r = h_nr;
                        _geometry.n_c = h_nc;
                        _geometry.c_x = h_cx;
                        _geometry.c_y = h_cy;
                    }
                }
            }
            // When no rule is accepted, the capacity and efficiency reported are the previous ones,
            // matching the restored geometry.
            if (!done) { P_new = P_h; Q_new = Q_h; }
            // Built from the geometry after the loop, which is either the accepted layout or the
            // restored baseline. Rule holds the last rule drawn, which is the last one rejected
            // when none was accepted. The centre arrays are the geometry's own, not copies.
            OptimizationResult result = new OptimizationResult
            {
                Rule = rule,
                RulesTried = triedRules,
                PredictedCapacity = P_new,
                Efficiency = Q_new,
                HoleLength = _geometry.l,
                HoleHeight = _geometry.h,
                NRows = _geometry.n_r,
                NCols = _geometry.n_c,
                XCentres = _geometry.c_x,
                YCentres = _geometry.c_y,
                XSpacing = (_geometry.n_c > 1) ? _geometry.c_x[1] - _geometry.c_x[0] - _geometry.l : 0,
                YSpacing = (_geometry.n_r > 1) ? _geometry.c_y[1] - _geometry.c_y[0] - _geometry.h : 0,
                HoleArea = _geometry.l * _geometry.h,
                MinHoleArea = _constraints.A_min,
                MinHoleHeight = _constraints.h_min
            };
            return result;
        }
    }

    /// <summary>
    /// Class <c>ShapeRuleSelector</c> represents
    /// internal coding for the hole placement 
    /// rule under consideration.
    /// Produces a new geometry based on the hole
    /// placement rule which is returned to the 
    /// <c>PerforationStep</c> class for the next perforation step.
    /// </summary>
    public class ShapeRuleSelector
    {
        /// <summary>
        /// The geometry is shared with the caller, not copied; RuleSelection writes into it.
        /// </summary>
        private Geometry _geometry;
        private Constraints _constraints;
        internal ShapeRuleSelector(Geometry geometry, Constraints constraints)
        {
            _geometry = geometry;
            _constraints = constraints;
        }
        /// <summary>
        /// S, G, R and C lead to the shrink, grow, row and column builders, and their result is
        /// written into the geometry. A builder that cannot meet the constraints returns null, and
        /// the geometry comes back unchanged. Any other rule value returns null without touching
        /// the geometry.
        /// </summary>
        internal Geometry RuleSelection(ShapeRuleName rule)
        {
            // The empty scheme is only a starting value; each recognised rule replaces it.
            RuleScheme updates = new RuleScheme();
            if (rule == ShapeRuleName.S) { updates = _shrinkGeometryUpdates(); }
            else if (rule == ShapeRuleName.G) { updates = _growGeometryUpdates(); }
            else if (rule == ShapeRuleName.R) { updates = _rowGeometryUpdates(); }
            else if (rule == ShapeRuleName.C) { updates = _columnGeometryUpdates(); }
            else { return null; }
            _geometry.updateGeometry(updates);
            return _geometry;
        }
        /// <summary>
        /// Cuts hole length by 10% and sets height from r: l = 20, r = 2 gives 18 x 9. A
        /// non-positive length, an area below A_min or a height below h_min returns null. Otherwise
        /// BestCentre places the smaller holes and RoundAR pulls the ratio back within tolerance,
        /// and a failure in either also returns null. Row and column counts are kept.
        /// </summary>
        private RuleScheme _shrinkGeometryUpdates()
        {
            double length = _geometry.l * 0.90;
            double height = length / _geometry.r;
            double[] centresX;
            double[] centresY;
            if ((length <= 0) || (length * height < _constraints.A_min) || (height < _constraints.h_min))
            {
                centresX = null;
                centresY = null;
            }
            else 
            {
                BestCentre centre = new BestCentre(_geometry, _constraints, length, height, _geometry.n_c, _geometry.n_r);
                // When the shrunk holes are short compared with the plate (height / y < 0.6), the
                // iterative x placement with 50 as its argument is used. Taller holes use the other
                // placement.
                if (height / _geometry.y < 0.60) { centresX = centre.locateXcentres_Type1(50); }
                else { centresX = centre.locateXcentres_Type2(); }
                centresY = centre.locateYcentres();
            }
            
            if (centresX != null && centresY != null)
            {
                RoundAR update = new RoundAR(_geometry, length, height, centresX, centresY);
                (double[] newCentresX, double[] newCentresY, double newLength, double newHeight) = update.roundHoleAspectRatio();
                bool nullUpdate = (newCentresX == null || newCentresY == null || double.IsNaN(newLength) || double.IsNaN(newHeight));
                if (nullUpdate) { return null; }
                return new RuleScheme(newLength, newHeight, _geometry.n_r, _geometry.n_c, newCentresX, newCentresY);  

            }
            else { return null; }
        }
        /// <summary>
        /// Lengthens holes by 10%, with height again set to length / r. The current pitch between
        /// the first two centres (0 for a single row or column) feeds the edge-offset check below.
        /// New centres come from BestCentre and then RoundAR, as in the shrink.
        /// </summary>
        private RuleScheme _growGeometryUpdates()
        {
            double incLength = _geometry.l * 1.10;
            double incHeight = incLength / _geometry.r;
            // These copies serve only to read the current pitch; both are overwritten below either
            // way.
            double[] centresX = _geometry.c_x.Select(c => c).ToArray();
            double[] centresY = _geometry.c_y.Select(c => c).ToArray();
            double p_x;
            double p_y;
            if (_geometry.n_r > 1) { p_y = centresY[1] - centresY[0]; }
            else { p_y = 0; }
            if (_geometry.n_c > 1) { p_x = centresX[1] - centresX[0]; }
            else { p_x = 0; }

            // The grow proceeds only when the grown holes keep both edge offsets: s_x_o <= 0.5 (x - L
            // - (n_c - 1) p_x) and s_y_o <= 0.5 (y - H - (n_r - 1) p_y).
            if (!(_constraints.s_x_o > 0.5 * (_geometry.x - incLength - (_geometry.n_c - 1) * p_x)
                || _constraints.s_y_o > 0.5 * (_geometry.y - incHeight - (_geometry.n_r - 1) * p_y)))
            {
                BestCentre centre = new BestCentre(_geometry, _constraints, incLength, incHeight, _geometry.n_c, _geometry.n_r);
                // The choice between the two x placements uses the grown height against the same
                // 0.6 split as the shrink.
                if (incHeight / _geometry.y < 0.60) { centresX = centre.locateXcentres_Type1(50); }
                else { centresX = centre.locateXcentres_Type2(); }
                centresY = centre.locateYcentres();
            }
            else { centresX = null; centresY = null; }
            
            if (centresX != null && centresY != null)
            {
                RoundAR update = new RoundAR(_geometry, incLength, incHeight, centresX, centresY);
                (double[] newCentresX, double[] newCentresY, double newLength, double newHeight) = update.roundHoleAspectRatio();
                bool nullUpdate = (newCentresX == null || newCentresY == null || double.IsNaN(newLength) || double.IsNaN(newHeight));
                if (nullUpdate) { return null; }
                return new RuleScheme(newLength, newHeight, _geometry.n_r, _geometry.n_c, newCentresX, newCentresY);
            }
            else { return null; }
        }
        /// <summary>
        /// Adds one row at the current hole size. Only the y centres are re-placed by BestCentre
        /// and the x centres are kept; a null from placement yields no update.
        /// </summary>
        private RuleScheme _rowGeometryUpdates()
        {
            int noRows = _geometry.n_r + 1;
            BestCentre centre = new BestCentre(_geometry, _constraints, _geometry.l, _geometry.h, _geometry.n_c, noRows);
            double[] centresY = centre.locateYcentres();
            if (centresY != null) { return new RuleScheme(_geometry.l, _geometry.h, noRows, _geometry.n_c, _geometry.c_x, centresY); }
            else { return null; }
        }
        /// <summary>
        /// Adds one column at the current hole size. The x centres are re-placed using the 0.6
        /// height-to-plate split, here on the unchanged height, and the y centres are kept.
        /// </summary>
        private RuleScheme _columnGeometryUpdates()
        {
            int noCols = _geometry.n_c + 1;
            BestCentre centre = new BestCentre(_geometry, _constraints, _geometry.l, _geometry.h, noCols, _geometry.n_r);
            double[] centresX;
            if (_geometry.h / _geometry.y < 0.60) { centresX = centre.locateXcentres_Type1(50); }
            else { centresX = centre.locateXcentres_Type2(); }
            if (centresX != null) { return new RuleScheme(_geometry.l, _geometry.h, _geometry.n_r, noCols, centresX, _geometry.c_y); }
            else { return null; }
        }
        
    }
    /// <summary>
    /// Carries one rule's proposed hole size, counts and centres from the builders to
    /// Geometry.updateGeometry.
    /// </summary>
    internal class RuleScheme
    {
        /// <summary>
        /// NaN, -1 and empty arrays mark an unset scheme.
        /// </summary>
        internal RuleScheme()
        {
            length = double.NaN;
            height = double.NaN;
            noRows = -1;
            noCols = -1;
            centresX = new double[0];
            centresY = new double[0];
        }
        /// <summary>
        /// Copies both centre arrays, so the geometry that later takes them shares no storage with
        /// their source. Rows come before columns in the argument order.
        /// </summary>
        internal RuleScheme(double length_, double height_, int no_rows, int no_columns, double[] centres_x, double[] centres_y) 
        {
            length = length_;
            height = height_;
            noRows = no_rows;
            noCols = no_columns;
            centresX = centres_x.Select(c => c).ToArray();
            centresY = centres_y.Select(c => c).ToArray();
        }
        internal double length { get; set; }
        internal double height { get; set; }
        internal int noRows { get; set; }
        internal int noCols { get; set; }
        internal double[] centresX { get; set; }
        internal double[] centresY { get; set; }
    }

    /// <summary>
    /// Record of one step: the rule drawn, the rules discarded, the resulting capacity, efficiency
    /// and layout, the derived spacing and area, and the limits in force. A later step resumes from
    /// it.
    /// </summary>
    public class OptimizationResult
    {
        /// <summary>
        /// NaN, -1 and empty collections stand for unset; StepForwards fills every field.
        /// </summary>
        public OptimizationResult() 
        {
            Rule = ShapeRuleName.Default;
            RulesTried = new List<ShapeRuleName>();
            PredictedCapacity = double.NaN;
            Efficiency = double.NaN;
            HoleLength = double.NaN;
            HoleHeight = double.NaN;
            NRows = -1;
            NCols = -1;
            XCentres = new double[0];
            YCentres = new double[0];
            XSpacing = double.NaN;
            YSpacing = double.NaN;
            HoleArea = double.NaN;
            MinHoleArea = double.NaN;
            MinHoleHeight = double.NaN;
        }
        public ShapeRuleName Rule {  get; set; }
        public List<ShapeRuleName> RulesTried { get; set; }
        public double PredictedCapacity { get; set; }
        public double Efficiency {  get; set; }
        public double HoleLength { get; set; }
        public double HoleHeight { get; set; }
        public int NRows { get; set; }
        public int NCols { get; set; }
        public double[] XCentres { get; set; }
        public double[] YCentres { get; set; }
        public double XSpacing { get; set; }
        public double YSpacing { get; set; }
        public double HoleArea { get; set; }
        public double MinHoleArea { get; set; }
        public double MinHoleHeight { get; set; }
    }

    /// <summary>
    /// Adjusts a proposed hole size and centre set so length / height lands near the geometry's
    /// target ratio r, using trial moves of the hole edges in steps of 0.05.
    /// </summary>
    internal class RoundAR
    {
        /// <summary>
        /// Stores copies of the centres, so building the adjusted layout leaves the caller's arrays
        /// unchanged.
        /// </summary>
        internal RoundAR(Geometry geometry, double l, double h, double[] c_x, double[] c_y)
        {
            _geometry = geometry;
            _length = l;
            _height = h;
            _Xcentres = c_x.Select(c => c).ToArray();
            _Ycentres = c_y.Select(c => c).ToArray();
        }
        private Geometry _geometry { get; set; }
        private double _length { get; set; }
        private double _height { get; set; }
        private double[] _Xcentres { get; set; }
        private double[] _Ycentres { get; set; }
        /// <summary>
        /// Relative tolerance on r: with r = 2 the accepted band is 1.95 to 2.05.
        /// </summary>
        private double _tol = 0.025;
        /// <summary>
        /// Returns (x centres, y centres, length, height). A ratio already inside the band returns
        /// the inputs unchanged, for example 18 x 9 against r = 2. A non-positive length or height
        /// returns nulls and NaN, which the shrink and grow builders treat as no update. Otherwise
        /// the edges are rebuilt, centres become edge midpoints, and the size is read from the
        /// first hole.
        /// </summary>
        internal (double[], double[], double, double) roundHoleAspectRatio()
        {
            (var x1, var x2) = PerforationArrangement.xCoords(_length, _Xcentres);
            (var y1, var y2) = PerforationArrangement.yCoords(_height, _Ycentres);

            ART movementType = ART.o;
            if (_length > 0 && _height > 0)
            {
                double holeAspectRatio = _length / _height;
                int itc = 1;
                if (holeAspectRatio < _geometry.r * (1 - _tol) ||
                    holeAspectRatio > _geometry.r * (1 + _tol))
                {
                    if (holeAspectRatio > _geometry.r * (1 + _tol))
                    {
                        // The trial loops only evaluate the ratio that moving the edges by 0.05 *
                        // itc would give; x1 and x2 stay unchanged until the switch below. Up to
                        // five x trials run, then y trials restart itc at 1.
                        while (itc <= 5 && holeAspectRatio > _geometry.r * (1 + _tol))
                        {
                            movementType = ART.xa;
                            double newX1 = x1[0] - 0.05 * itc;
                            double newX2 = x2[0] + 0.05 * itc;
                            holeAspectRatio = (newX2 - newX1) / _height;
                            itc++;
                        }
                        // itc above 5 means the x trials ran out without reaching the band, so y
                        // edges are tried next.
                        if (itc > 5)
                        {
                            movementType = ART.ya;
                            itc = 1;
                            while (itc <= 5 && holeAspectRatio > _geometry.r * (1 + _tol))
                            {
                                double newY1 = y1[0] - 0.05 * itc;
                                double newY2 = y2[0] + 0.05 * itc;
                                holeAspectRatio = _length / (newY2 - newY1);
                                itc++;
                            }
                        }
                    }
                    // This test is separate, not an else, so it also sees the ratio and the itc
                    // value left by the branch above.
                    if (holeAspectRatio < _geometry.r * (1 - _tol))
                    {
                        while (itc <= 5 && holeAspectRatio < _geometry.r * (1 - _tol))
                        {
                            movementType = ART.xb;
                            double newX1 = x1[0] - 0.05 * itc;
                            double newX2 = x2[0] + 0.05 * itc;
                            holeAspectRatio = (newX2 - newX1) / _height;
                            itc++;
                        }
                        if (itc > 5)
                        {
                            movementType = ART.yb;
                            itc = 1;
                            while (itc <= 5 && holeAspectRatio < _geometry.r * (1 - _tol))
                            {
                                // Here the y edges move inward, shortening the height so the ratio
                                // rises.
                                double newY1 = y1[0] + 0.05 * itc;
                                double newY2 = y2[0] - 0.05 * itc;
                                holeAspectRatio = _length / (newY2 - newY1);
                                itc++;
                            }
                        }
                    }
                    // Edits apply only when the trials ended with itc at 5 or below. Each edge is
                    // rounded to one decimal and moved by 0.05 * itc, in the direction set by the
                    // last trial loop. Otherwise the edges keep their unrounded values.
                    if (itc <= 5)
                    {
                        switch (movementType)
                        {
                            case ART.xa: x1 = x1.Select(i => Math.Round(i, 1) + 0.05 * itc).ToArray();
                                x2 = x2.Select(i => Math.Round(i, 1) - 0.05 * itc).ToArray(); break;
                            case ART.xb: x1 = x1.Select(i => Math.Round(i, 1) - 0.05 * itc).ToArray();
                                x2 = x2.Select(i => Math.Round(i, 1) + 0.05 * itc).ToArray(); break;
                            case ART.ya: y1 = y1.Select(i => Math.Round(i, 1) - 0.05 * itc).ToArray();
                                y2 = y2.Select(i => Math.Round(i, 1) + 0.05 * itc).ToArray(); break;
                            case ART.yb: y1 = y1.Select(i => Math.Round(i, 1) + 0.05 * itc).ToArray();
                                y2 = y2.Select(i => Math.Round(i, 1) - 0.05 * itc).ToArray(); break;
                        }
                    }
                    // Centres are midpoints of each hole's rebuilt edges; Zip pairs edges by index
                    // and stops at the shorter array.
                    double[] newCentresX = x1.Zip(x2, (a1, a2) => (a1 + a2) / 2).ToArray();
                    double[] newCentresY = y1.Zip(y2, (b1, b2) => (b1 + b2) / 2).ToArray();

                    // Length and height come from the first hole only, matching the single hole
                    // size Geometry keeps.
                    double xL = x2[0] - x1[0];
                    double yL = y2[0] - y1[0];
                    return (newCentresX, newCentresY, xL, yL);
                }
                else return (_Xcentres, _Ycentres, _length, _height);
            }
            else return (null, null, double.NaN, double.NaN);
        }
        /// <summary>
        /// Variant that measures the ratio from the rebuilt edge spans rather than the stored
        /// length and height, and returns only centres. If either span is not positive, the centres
        /// are still rebuilt from the unmodified edges.
        /// </summary>
        internal (double[], double[]) roundHoleAspectRatio_OLD()
        {
            (var x1, var x2) = PerforationArrangement.xCoords(_length, _Xcentres);
            (var y1, var y2) = PerforationArrangement.yCoords(_height, _Ycentres);

            ART movementType = ART.o;
            if (x2[0] - x1[0] > 0 && y2[0] - y1[0] > 0)
            {
                double holeAspectRatio = (x2[0] - x1[0]) / (y2[0] - y1[0]);
                int itc = 1;
                // An in-band ratio sets no movement, so the switch below changes nothing and the
                // centres are plain edge midpoints.
                if (holeAspectRatio >= _geometry.r * (1 - _tol) &&
                    holeAspectRatio <= _geometry.r * (1 + _tol))
                {
                    movementType = ART.o;
                }
                else
                {
                    if (holeAspectRatio > _geometry.r * (1 + _tol))
                    {
                        while (itc <= 5 && holeAspectRatio > _geometry.r * (1 + _tol))
                        {
                            movementType = ART.xa;
                            double newX1 = x1[0] - 0.05 * itc;
                            double newX2 = x2[0] + 0.05 * itc;
                            holeAspectRatio = (newX2 - newX1) / (y2[0] - y1[0]);
                            itc++;
                        }
                        if (itc > 5)
                        {
                            movementType = ART.ya;
                            itc = 1;
                            while (itc <= 5 && holeAspectRatio > _geometry.r * (1 + _tol))
                            {
                                double newY1 = y1[0] - 0.05 * itc;
                                double newY2 = y2[0] + 0.05 * itc;
                                holeAspectRatio = (x2[0] - x1[0]) / (newY2 - newY1);
                                itc++;
                            }
                        }
                    }
                    else if (holeAspectRatio < _geometry.r * (1 - _tol))
                    {
                        while (itc <= 5 && holeAspectRatio < _geometry.r * (1 - _tol))
                        {
                            movementType = ART.xb;
                            double newX1 = x1[0] - 0.05 * itc;
                            double newX2 = x2[0] + 0.05 * itc;
                            holeAspectRatio = (newX2 - newX1) / (y2[0] - y1[0]);
                            itc++;
                        }
                        if (itc > 5)
                        {
                            movementType = ART.yb;
                            itc = 1;
                            while (itc <= 5 && holeAspectRatio < _geometry.r * (1 - _tol))
                            {
                                double newY1 = y1[0] + 0.05 * itc;
                                double newY2 = y2[0] - 0.05 * itc;
                                holeAspectRatio = (x2[0] - x1[0]) / (newY2 - newY1);
                                itc++;
                            }
                        }
                    }
                }
                // Same edit as roundHoleAspectRatio: round to one decimal, then shift by 0.05 *
                // itc, skipped once itc has passed 5.
                if (itc <= 5)
                {
                    switch (movementType)
                    {
                        case ART.xa:
                            x1 = x1.Select(i => Math.Round(i, 1) + 0.05 * itc).ToArray();
                            x2 = x2.Select(i => Math.Round(i, 1) - 0.05 * itc).ToArray();
                            break;
                        case ART.xb:
                            x1 = x1.Select(i => Math.Round(i, 1) - 0.05 * itc).ToArray();
                            x2 = x2.Select(i => Math.Round(i, 1) + 0.05 * itc).ToArray();
                            break;
                        case ART.ya:
                            y1 = y1.Select(i => Math.Round(i, 1) - 0.05 * itc).ToArray();
                            y2 = y2.Select(i => Math.Round(i, 1) + 0.05 * itc).ToArray();
                            break;
                        case ART.yb:
                            y1 = y1.Select(i => Math.Round(i, 1) + 0.05 * itc).ToArray();
                            y2 = y2.Select(i => Math.Round(i, 1) - 0.05 * itc).ToArray();
                            break;
                    }
                }
            }
            // Centres are returned in every case, even when no edge was edited.
            double[] newCentresX = x1.Zip(x2, (a1, a2) => (a1 + a2) / 2).ToArray();
            double[] newCentresY = y1.Zip(y2, (b1, b2) => (b1 + b2) / 2).ToArray();
            return (newCentresX, newCentresY);
        }
        
    }
}
