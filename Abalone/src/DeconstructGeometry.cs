/*
 * A Grasshopper component that unpacks the history stored on a SelriZa.Geometry input into
 * outputs: hole size, row and column counts, spacings, hole centre points, efficiency, capacity,
 * and the rules tried and selected. When it is placed with nothing wired to Iteration, it creates
 * an integer slider set to 1 and connects it. SolveInstance reads Iteration as a double, then an
 * int, then a string. A valid 1-based value emits that one history step. When Iteration yields no
 * value, iter stays -1 and every step is emitted as lists, with data trees built by PointDataTree
 * and EnumDataTree.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using SelriZa;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using System.Collections.Generic;

namespace Abalone
{
    public class DeconstructGeometry : BaseComponent
    {

        public DeconstructGeometry() : base("Deconstruct Geometry", "Deconstruct", "DeconstructGeometry", ComponentCategory.Optimize,
                                        GH_Exposure.primary, Properties.Resources.icon_deconstruct)
        {
        }

        // Set default value for inputs.
        public override void AddedToDocument(GH_Document document)
        {
            // A slider is only added when nothing feeds Iteration, so an existing connection is
            // left as it is.
            if (Params.Input[1].SourceCount == 0)
            {
                // Important to expire solution else nickname won't show upon placement.
                Attributes.ExpireLayout();
                // Laying out the component also positions its input grips, whose pivot is read
                // below to place the slider.
                Attributes.PerformLayout();

                // Create Number Slider.
                var slider = new GH_NumberSlider();
                // The slider needs attributes before it is added to the document and before its
                // pivot is set below.
                slider.CreateAttributes();
                document.AddObject(slider, false);

                // Connect slider to component.
                Params.Input[1].AddSource(slider);

                // Set slider attributes.
                {
                    // This range does not follow the history length. A value of 0, or one above
                    // the number of recorded steps, makes SolveInstance report an error.
                    slider.Slider.Minimum = 0;
                    slider.Slider.Maximum = 10;
                    slider.Slider.DecimalPlaces = 0;
                    slider.SetSliderValue(1);
                }

                // Set position of slider.
                var pivot = Params.Input[1].Attributes.Pivot;
                // Places the slider 224 units to the left of the Iteration grip and 10 units above
                // it.
                slider.Attributes.Pivot = new PointF(pivot.X - 224 /* Magic # */, pivot.Y - 10 /* Magic # */);

            }
            // Runs the base handling after the slider setup, whether or not a slider was added.
            base.AddedToDocument(document);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Anything can be wired here. SolveInstance rejects inputs that do not convert to
            // SelriZa.Geometry.
            pManager.AddGenericParameter("Geometry", "Geometry", "Takes output from geometry.", GH_ParamAccess.item);
            // A 1-based step number, so 1 selects the first history entry. It is optional, and
            // leaving it empty emits all steps.
            pManager.AddIntegerParameter("Iteration", "Iteration", "The iteration of the geometry to deconstruct.", GH_ParamAccess.item);

            // Make Iteration input optional.
            pManager[1].Optional = true;

            
            // Make input wires faint
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            // Both input wires are drawn faint.
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Output order sets the indices 0 to 10 that SolveInstance writes to. Inserting or
            // reordering a parameter here shifts every SetData call.
            pManager.AddNumberParameter("Hole Length", "Hole Length", "Length of optimised hole (mm).", GH_ParamAccess.list);
            pManager.AddNumberParameter("Hole Height", "Hole Height", "Height of optimised hole (mm).", GH_ParamAccess.list);
            pManager.AddIntegerParameter("# Rows", "# Rows", "Number of holes in the y-direction (# rows).", GH_ParamAccess.list);
            pManager.AddIntegerParameter("# Columns", "# Columns", "Number of holes in the x-direction (# columns).", GH_ParamAccess.list);
            pManager.AddNumberParameter("X-Spacing", "X-Spacing", "Spacing of holes in the x-direction (mm).", GH_ParamAccess.list);
            pManager.AddNumberParameter("Y-Spacing", "Y-Spacing", "Spacing of holes in the y-direction (mm).", GH_ParamAccess.list);
            // Tree access is needed because all-steps mode gives each step its own branch of
            // points. Single-step mode sets a flat list.
            pManager.AddPointParameter("Hole centres", "Hole centres", "List of hole co-ordinates as (x,y) pairs.", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Efficiency", "Efficiency", "The efficiency of the resulting configuration of perforations (efficiency > 1 is performing better than an unperforated plate).", GH_ParamAccess.list);
            pManager.AddNumberParameter("Capacity", "Capacity", "The elastic buckling capacity of the perforated plate.", GH_ParamAccess.list);
            // This is also a tree, with one branch of rejected rules per step in all-steps mode.
            pManager.AddGenericParameter("Rules Tried", "Rules Tried", "Rules that were rejected upon selection in a given step", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Rule Selected", "Rule Selected", "Rule that was selected in a given step", GH_ParamAccess.list);
            
            // Hides the viewport preview of the hole centre points (output 6).
            pManager.HideParameter(6);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The component stops with an error if the input cannot be converted.
            if (!GH_Converter.TryGetItem<SelriZa.Geometry>(DA, 0, out var geo))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Geometry input is not valid.");
                    return;
            }

            int NHist = geo.history.Count;
            // Adds the step count to the text shown under the component.
            Message += "\nTotal Iterations: " + NHist.ToString();

            // if no geometry history, return w/ a warning statement
            if (NHist == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The Geometry input has no history.");
                return;
            }
            
            // default iter
            int iter = -1;

            // A slider delivers a number, so this double branch normally handles it. The cast
            // truncates: 2.7 becomes step 2. A value such as 0.5 passes the > 0 test but becomes
            // 0, which leads to the iter == 0 warning below.
            if (GH_Converter.TryGetItem<double>(DA, 1, out var iterD))
            {
                if (iterD > 0)
                {
                    // The check runs before truncation. With 10 steps, 10.5 is rejected even
                    // though it would truncate to 10.
                    if (iterD <= NHist)
                    {
                        iter = (int)iterD;
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The iter input is not valid (double parse is larger than the completed iterations.");
                        return;
                    }
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The iter input is not valid (double <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<int>(DA, 1, out var iterI))
            {
                if (iterI > 0)
                {
                    if (iterI <= NHist)
                    {
                        iter = iterI;
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The iter input is not valid (int is larger than the completed iterations.");
                        return;
                    }
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The iter input is not valid (int <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<string>(DA, 1, out var iterS))
            {
                // The text must be a whole number. "3" is accepted, but "3.0" fails int.TryParse
                // and reports the error below.
                if (int.TryParse(iterS, out var parsedIter) && parsedIter > 0)
                {
                    if (parsedIter <= NHist)
                    {
                        iter = parsedIter;
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The iter input is not valid (string parse is larger than the completed iterations.");
                        return;
                    }
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The iter input is not valid (string parse failed or <= 0).");
                    return;
                }
            }


            // A positive iter has already been checked against NHist, so iter-1 is a valid history
            // key.
            if (iter > 0)
            {
                // The history entry is looked up by iter-1, so Iteration 1 reads entry 0.
                DA.SetData(0, geo.history[iter-1].HoleLength);
                DA.SetData(1, geo.history[iter-1].HoleHeight);
                DA.SetData(2, geo.history[iter-1].NRows);
                DA.SetData(3, geo.history[iter-1].NCols);
                DA.SetData(4, geo.history[iter-1].XSpacing);
                DA.SetData(5, geo.history[iter-1].YSpacing);
                var XCentres = geo.history[iter-1].XCentres;
                var YCentres = geo.history[iter-1].YCentres;
                // Set XCentres and Ycentres into a List of Point3d
                List<Point3d> centres = new List<Point3d> { };
                // Builds the full grid, pairing every X centre with every Y centre in X-major
                // order. With 3 X and 2 Y values this gives 6 points: (x0,y0), (x0,y1), (x1,y0),
                // and so on.
                for (int i = 0; i < XCentres.Length; i++)
                {
                    for (int j = 0; j < YCentres.Length; j++)
                    {
                        centres.Add(new Point3d(XCentres[i], YCentres[j], 0));
                    }
                }
                DA.SetDataList(6, centres);
                DA.SetData(7, geo.history[iter-1].Efficiency);
                DA.SetData(8, geo.history[iter-1].PredictedCapacity);
                DA.SetDataList(9, geo.history[iter-1].RulesTried);
                DA.SetData(10, geo.history[iter-1].Rule);
            }
            else if (iter == 0)
            {
                // Reached only when a double between 0 and 1 truncates to 0.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The Geometry input has no history.");
            }
            else if (iter == -1)
            {
                // In all-steps mode every output holds one item per history entry, in the
                // enumeration order of history.Values. Item k of each list therefore describes the
                // same step.
                DA.SetDataList(0, (geo.history.Values.Select(o => o.HoleLength)).ToList());
                DA.SetDataList(1, (geo.history.Values.Select(o => o.HoleHeight)).ToList());
                // The row and column counts are kept as lists because PointDataTree uses them to
                // decide how many branches to build.
                var nr = (geo.history.Values.Select(o => o.NRows)).ToList();
                var nc = (geo.history.Values.Select(o => o.NCols)).ToList();
                DA.SetDataList(2, nr);
                DA.SetDataList(3, nc);
                DA.SetDataList(4, geo.history.Values.Select(o => o.XSpacing));
                DA.SetDataList(5, geo.history.Values.Select(o => o.YSpacing));
                var XC = (geo.history.Values.Select(o => o.XCentres)).ToList();
                var YC = (geo.history.Values.Select(o => o.YCentres)).ToList();
                // Output 6 gets one branch per step, holding that step's centre grid.
                DA.SetDataTree(6, PointDataTree(XC, YC, nr, nc));
                DA.SetDataList(7, (geo.history.Values.Select(o => o.Efficiency)).ToList());
                DA.SetDataList(8, (geo.history.Values.Select(o => o.PredictedCapacity)).ToList());
                var ruletried = (geo.history.Values.Select(o => o.RulesTried)).ToList();
                // Output 9 gets one branch per step, holding the rules rejected at that step.
                DA.SetDataTree(9, EnumDataTree(ruletried));
                var rule = (geo.history.Values.Select(o => o.Rule)).ToList();
                DA.SetDataList(10, rule);
            }
        }
        public override Guid ComponentGuid => new Guid("999B75DE-64F3-4A06-98B7-9AF3E83720FB");

        /// <summary>
        /// Creates branch {i} for step i and fills it with the X-by-Y grid of centres. A step whose
        /// centre arrays are null still gets an empty branch, so branch numbers stay aligned with
        /// the list outputs.
        /// </summary>
        private DataTree<Point3d> PointDataTree(List<double[]> c_x, List<double[]> c_y, List<int> n_r, List<int> n_c)
        {
            DataTree<Point3d> tree1 = new DataTree<Point3d>();
            // The number of branches is the smaller of the two count lists. Both come from the
            // same history, so they normally match the centre lists too.
            int Nitems = Math.Min(n_r.Count, n_c.Count);
            for (int i = 0; i < Nitems; i++)
            {
                GH_Path path = new GH_Path(i);
                // Ensures the branch exists even if nothing is added to it.
                tree1.EnsurePath(path);

                if (c_x[i] == null || c_y[i] == null)
                {
                    continue;
                }

                foreach (double item1 in c_x[i])
                {
                    foreach (double item2 in c_y[i])
                    {
                        // new GH_Path(i) addresses the same branch as path.
                        tree1.Add(new Point3d(item1, item2, 0), new GH_Path(i));
                    }
                }
            }
            return tree1;
        }
        /// <summary>
        /// Turns each step's list of rules into branch {i}. A null list leaves an empty branch, so
        /// branch indices keep matching step positions.
        /// </summary>
        private DataTree<ShapeRuleName> EnumDataTree(List<List<ShapeRuleName>> ll)
        {
            DataTree<ShapeRuleName> tree1 = new DataTree<ShapeRuleName>();
            for (int i = 0; i < ll.Count; i++)
            {
                GH_Path path = new GH_Path(i);
                tree1.EnsurePath(path);

                if (ll[i] == null)
                {
                    continue;
                }

                for (int j = 0; j < ll[i].Count; j++)
                {
                    tree1.Add(ll[i][j], path);
                }
                
            }
            return tree1;
        }
    }
}
