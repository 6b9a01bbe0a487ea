/*
 * A Grasshopper component that rolls a Geometry back a chosen number of steps through its
 * optimisation history. The Step count is read as a number or as text, and a count of zero or less
 * passes the geometry through unchanged. Otherwise the history entry at that many steps from the
 * end supplies the hole grid, sizes and centres for a rebuilt Geometry, which keeps only the
 * earlier entries. A count larger than the history yields a geometry with no holes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using SelriZa;


namespace Abalone.Integration
{
    public class UndoGeometry : BaseComponent
    {
        public UndoGeometry()
            : base(name: "Undo Geometry",
                nickname: "UndoGeometry",
                description: "Undo Geometry",
                category: ComponentCategory.Plot,
                exposure: GH_Exposure.secondary,
                icon: Properties.Resources.icon_undo)
        { }


        /// <summary>
        /// When the Step input has no wire, an integer slider from 0 to 10, set to 1, is created
        /// and wired to it, so a new component undoes one step by default.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            if (Params.Input[1].SourceCount == 0)
            {
                // The layout is refreshed first so that the Step input's pivot is current when the
                // slider is placed next to it.
                Attributes.ExpireLayout();
                Attributes.PerformLayout();

                GH_NumberSlider slider = new GH_NumberSlider();
                slider.CreateAttributes();
                document.AddObject(slider, false);
                Params.Input[1].AddSource(slider);

                slider.Slider.Minimum = 0;
                slider.Slider.Maximum = 10;
                slider.Slider.DecimalPlaces = 0;
                slider.SetSliderValue(1);

                // Places the slider 224 units left of and 10 units above the Step input grip.
                slider.Attributes.Pivot = new System.Drawing.PointF(
                    Params.Input[1].Attributes.Pivot.X - 224,
                    Params.Input[1].Attributes.Pivot.Y - 10
                );
            }
            base.AddedToDocument(document);
        }


        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "Geometry", "Geometry to undo.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Step", "Step", "The number of steps to undo.", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
        }


        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "Geometry", "Geometry", GH_ParamAccess.item);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!GH_Converter.TryGetItem(DA, 0, out Geometry? geometry))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Geometry input is not valid.");
                return;
            }

            // Step is tried as a double, then as an int, then as text; if none of these succeeds,
            // n stays -1 and the input is passed through unchanged.
            int n = -1;
            if (GH_Converter.TryGetItem(DA, 1, out double n1))
                if (n1 >= 0)
                {
                    n = (int)n1;
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The # Steps input is not valid (double < 0).");
                    return;
                }
            else if (GH_Converter.TryGetItem(DA, 1, out int n2))
                if (n2 >= 0)
                {
                    n = n2;
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The # Steps input is not valid (int <= 0).");
                    return;
                }
            else if (GH_Converter.TryGetItem(DA, 1, out string n3))
            {
                // If the text does not parse, TryParse sets n to 0, which also passes the geometry
                // through.
                int.TryParse(n3, out n);
            }

            Message = $"{Message}\nmax Undo(s): {geometry.history.Count}";
            if (n <= 0)
            {
                DA.SetData(0, geometry);
                return;
            }

            var x = geometry.x;
            var y = geometry.y;
            var t = geometry.t;
            var E = geometry.E;
            var v = geometry.v;
            var r = geometry.r;
            var l = geometry.l;
            var h = geometry.h;
            // Index of the history entry to restore, e.g. 5 entries and n = 2 give step 3, so
            // entry 3 is used and entries 0 to 2 are kept.
            var step = geometry.history.Count - n;

            if (step >= 0)
            {
                OptimizationResult result = geometry.history[step];
                int n_cols = result.NCols;
                int n_rows = result.NRows;
                double[] x_centres = result.XCentres;
                double[] y_centres = result.YCentres;

                // Only the entries before the restored one are copied, so undoing again steps back
                // further from that state.
                Dictionary<int, OptimizationResult> new_history = new Dictionary<int, OptimizationResult>();
                for (int i = 0; i < step; i++)
                {
                    new_history.Add(i, geometry.history[i]);
                }
                // Hole length and height come from the history entry; the other material and size
                // values come from the input.
                var undone = new Geometry(x, y, t, E, v, r, result.HoleLength, result.HoleHeight, n_cols, n_rows, x_centres.ToList(), y_centres.ToList());
                undone.history = new_history;
                DA.SetData(0, undone); // output
            }
            else
            {
                // Undoing more steps than the history holds gives an empty grid with no hole
                // centres, keeping the input's l and h.
                int n_cols = 0;
                int n_rows = 0;
                double[] x_centres = new double[] { };
                double[] y_centres = new double[] { };
                var undone = new Geometry(x, y, t, E, v, r, l, h, n_cols, n_rows, x_centres.ToList(), y_centres.ToList());
                DA.SetData(0, undone); // output
            }
        }


        public override Guid ComponentGuid => new Guid("DED8A0DB-7005-464C-9B16-5BC80B2614B3");
    }
}
