/*
 * Builds the starting plate-and-holes geometry for the optimisation from twelve inputs.
 * InitialGeometry, a BaseComponent, registers the inputs and one generic output. SolveInstance
 * reads the inputs in index order through the TryGetItem extension, accepting a double, an int or
 * a parsable string. For most inputs it stops with an error message at the first value that is
 * missing or out of range. It then centres a grid of columns by rows holes on the plate, gets the
 * hole centre coordinates from PerforationArrangement, and packs everything into a Geometry object
 * on output 0.
 */
namespace Abalone
{
    using System;
    using System.Linq;
    using Grasshopper.Kernel;
    using SelriZa;

    /// <summary>
    /// Inherits the version message, the wire palette and the stored icon and exposure from
    /// BaseComponent; only inputs, output and solving are defined here.
    /// </summary>
    public class InitialGeometry : BaseComponent
    {
        /// <summary>
        /// Lands in the Setup sub-tab of the Abalone tab at primary exposure.
        /// </summary>
        public InitialGeometry()
          : base("Initial Geometry", "InitialGeometry", "Construct the initial geometry that will be manipulated", ComponentCategory.Setup, Grasshopper.Kernel.GH_Exposure.primary, Properties.Resources.icon_construct) { }

        /// <summary>
        /// Input indices 0 to 11 are fixed here and read by those numbers in SolveInstance, so
        /// reordering or inserting a parameter means renumbering every TryGetItem call. Each input
        /// has a default, so the component solves with no wires connected.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The lengths are in millimetres. With the defaults, a 250 by 100 plate with one 15 by
            // 15 hole, the single hole centre lands at (125, 50).
            pManager.AddNumberParameter("Plate Length (X)", "Plate Length (X)", "Size of plate (mm) in the X co-ordinate direction (parallel to the load-axis). This should be greater than the Plate Width (Y).", GH_ParamAccess.item, 250);
            pManager.AddNumberParameter("Plate Width (Y)", "Plate Width (Y)", "Size of plate (mm) in the Y co-ordinate direction (perpendicular to the load-axis). This should be less than the Plate Length (X).", GH_ParamAccess.item, 100);
            pManager.AddNumberParameter("Thickness", "Thickness", "Size of plate (mm) in the Z co-ordinate direction (direction in which the plate buckles). Thin plate theory, plate width / thickness should be >~ 75.", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Young's Modulus", "Young's Modulus", "Young’s Modulus in Mpa (steel 203400).", GH_ParamAccess.item, 203400);
            pManager.AddNumberParameter("Poisson's Ratio", "Poisson's Ratio", "Poisson’s Ratio (steel 0.3).", GH_ParamAccess.item, 0.3);
            pManager.AddNumberParameter("Hole Aspect Ratio", "Hole Aspect Ratio", "Hole Length / Hole Height. This remains constant throughout optimisation.", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Hole Length", "Hole Length", "Size of hole (mm) in the X co-ordinate direction (parallel to the load-axis).", GH_ParamAccess.item, 15);
            pManager.AddNumberParameter("Hole Height", "Hole Height", "Size of hole (mm) in the Y co-ordinate direction (perpendicular to the load-axis).", GH_ParamAccess.item, 15);
            pManager.AddNumberParameter("X-Spacing", "X-Spacing", "Size of gap (mm) between holes in the X co-ordinate direction (applicable if # Columns > 1).", GH_ParamAccess.item, 0);
            // The nickname is wrapped in parentheses, as is the one for # Rows; these are the two
            // inputs marked optional below.
            pManager.AddNumberParameter("Y-Spacing", "(Y-Spacing)", "Size of gap (mm) between holes in the Y co-ordinate direction (applicable if # Rows > 1).", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("# Columns", "# Columns", "Initial number (#) of holes in the X co-ordinate direction.", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("# Rows", "(# Rows)", "Initial number (#) of holes in the Y co-ordinate direction.", GH_ParamAccess.item, 1);

            // Faint wires keep the many connections into this component visually light on the
            // canvas.
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[2].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[3].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[4].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[5].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[6].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[7].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[8].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[9].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[10].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[11].WireDisplay = GH_ParamWireDisplay.faint;

            // Only Y-Spacing and # Rows are optional. SolveInstance matches this: an unreadable
            // Y-Spacing stays at 0 and an unreadable # Rows becomes 1, where every other input
            // ends the solve with an error.
            pManager[9].Optional = true;
            pManager[11].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "Geometry", "Geometry object containing all relevant geometric parameters.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Every input uses the same cascade: try double, then int, then string, and finally report
        /// an error and return with no output set. Each TryGetItem call reads the input again, so a
        /// failed cast in one branch does not use up the value for the next.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // NaN only marks the value as not read yet. Every path that leaves it unset returns
            // before the value is used.
            double plateLength = double.NaN;
            // Any value that casts to double takes this branch. The int and string branches run
            // only when that cast fails or throws.
            if (DA.TryGetItem(0, out double _plateLength))
            {
                if (_plateLength > 0)
                    plateLength = _plateLength;
                else
                {
                    // Zero and negative lengths are rejected here, before any centre arithmetic,
                    // so the division and subtraction below never see a non-positive plate size.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The plate length input is not valid (double <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(0, out int _int_plateLength))
            {
                if (_int_plateLength > 0)
                    plateLength = _int_plateLength;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The plate length input is not valid (int <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(0, out string _str_plateLength))
            {
                if (double.TryParse(_str_plateLength, out double _double_plateLength) && _double_plateLength > 0)
                    plateLength = _double_plateLength;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The plate length input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                // Reached when the input has no data at all or its value fits none of the three
                // types.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid input type found for plate length.");
                return;
            }

            // Width is read and checked the same way as length. The two are not compared with each
            // other, even though the input description asks for length to be greater than width.
            double plateWidth = double.NaN;
            if (DA.TryGetItem(1, out double _plateWidth))
            {
                if (_plateWidth > 0)
                    plateWidth = _plateWidth;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The plate width input is not valid (double <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(1, out int _int_plateWidth))
            {
                if (_int_plateWidth > 0)
                    plateWidth = _int_plateWidth;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The plate width input is not valid (int <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(1, out string _str_plateWidth))
            {
                if (double.TryParse(_str_plateWidth, out double _double_plateWidth) && _double_plateWidth > 0)
                    plateWidth = _double_plateWidth;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The plate width input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid input type found for plate width.");
                return;
            }

            // Thickness must be strictly positive. No width-to-thickness ratio is enforced in this
            // method.
            double thickness = double.NaN;
            if (DA.TryGetItem(2, out double _thickness))
            {
                if (_thickness > 0)
                    thickness = _thickness;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The thickness input is not valid (double <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(2, out int _int_thickness))
            {
                if (_int_thickness > 0)
                    thickness = _int_thickness;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The thickness input is not valid (int <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(2, out string _str_thickness))
            {
                if (double.TryParse(_str_thickness, out double _double_thickness) && _double_thickness > 0)
                    thickness = _double_thickness;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The thickness input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid input type found for thickness.");
                return;
            }

            // Young's modulus follows the same positive-only rule, for example the default 203400.
            double E = double.NaN;
            if (DA.TryGetItem(3, out double _E))
            {
                if (_E > 0)
                    E = _E;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Young's Modulus input is not valid (double <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(3, out int _int_E))
            {
                if (_int_E > 0)
                    E = _int_E;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Young's Modulus input is not valid (int <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(3, out string _str_E))
            {
                if (double.TryParse(_str_E, out double _double_E) && _double_E > 0)
                    E = _double_E;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Young's Modulus input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid input type found for Young's Modulus.");
                return;
            }

            // Only positivity is checked, so any value above zero passes this cascade.
            double poissonRatio = double.NaN;
            if (DA.TryGetItem(4, out double _poissonRatio))
            {
                if (_poissonRatio > 0)
                    poissonRatio = _poissonRatio;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Poisson ratio input is not valid (double <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(4, out int _int_poissonRatio))
            {
                if (_int_poissonRatio > 0)
                    poissonRatio = _int_poissonRatio;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Poisson ratio input is not valid (int <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(4, out string _str_poissonRatio))
            {
                if (double.TryParse(_str_poissonRatio, out double _double_poissonRatio) && _double_poissonRatio > 0)
                    poissonRatio = _double_poissonRatio;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Poisson ratio input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid input type found for Poisson ratio.");
                return;
            }

            // The aspect ratio is read on its own. It is not derived from, or checked against,
            // hole length divided by hole height in this method.
            double holeAspectRatio = double.NaN;
            if (DA.TryGetItem(5, out double _holeAspectRatio))
            {
                if (_holeAspectRatio > 0)
                    holeAspectRatio = _holeAspectRatio;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Hole aspect ratio input is not valid (double <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(5, out int _int_holeAspectRatio))
            {
                if (_int_holeAspectRatio > 0)
                    holeAspectRatio = _int_holeAspectRatio;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Hole aspect ratio input is not valid (int <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(5, out string _str_holeAspectRatio))
            {
                if (double.TryParse(_str_holeAspectRatio, out double _double_holeAspectRatio) && _double_holeAspectRatio > 0)
                    holeAspectRatio = _double_holeAspectRatio;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Hole aspect ratio input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid input type found for Hole aspect ratio.");
                return;
            }

            // Hole length and height must be strictly positive, because they set each hole's size
            // in the centring formulas below.
            double holeLength = double.NaN;
            if (DA.TryGetItem(6, out double _holeLength))
            {
                if (_holeLength > 0)
                    holeLength = _holeLength;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The hole length input is not valid (double <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(6, out int _int_holeLength))
            {
                if (_int_holeLength > 0)
                    holeLength = _int_holeLength;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The hole length input is not valid (int <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(6, out string _str_holeLength))
            {
                if (double.TryParse(_str_holeLength, out double _double_holeLength) && _double_holeLength > 0)
                    holeLength = _double_holeLength;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The hole length input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid input type found for hole length.");
                return;
            }

            double holeHeight = double.NaN;
            if (DA.TryGetItem(7, out double _holeHeight))
            {
                if (_holeHeight > 0)
                    holeHeight = _holeHeight;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The hole height input is not valid (double <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(7, out int _int_holeHeight))
            {
                if (_int_holeHeight > 0)
                    holeHeight = _int_holeHeight;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The hole height input is not valid (int <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(7, out string _str_holeHeight))
            {
                if (double.TryParse(_str_holeHeight, out double _double_holeHeight) && _double_holeHeight > 0)
                    holeHeight = _double_holeHeight;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The hole height input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid input type found for hole height.");
                return;
            }

            // Spacing allows zero, unlike the sizes above, so adjacent holes may touch. Only
            // negative gaps are refused.
            double spacingX = double.NaN;
            if (DA.TryGetItem(8, out double _spacingX))
            {
                if (_spacingX >= 0)
                    spacingX = _spacingX;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The X-Spacing input is not valid (double < 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(8, out int _int_spacingX))
            {
                if (_int_spacingX >= 0)
                    spacingX = _int_spacingX;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The X-Spacing input is not valid (int < 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(8, out string _str_spacingX))
            {
                if (double.TryParse(_str_spacingX, out double _double_spacingX) && _double_spacingX >= 0)
                    spacingX = _double_spacingX;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The X-Spacing input is not valid (string parse failed or < 0).");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid input type found for X-Spacing.");
                return;
            }

            // Starts at 0 rather than NaN, and this cascade has no final else branch. An empty or
            // unreadable Y-Spacing therefore silently keeps 0 instead of stopping the solve.
            double spacingY = 0;
            if (DA.TryGetItem(9, out double _spacingY))
            {
                if (_spacingY >= 0)
                    spacingY = _spacingY;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Y-Spacing input is not valid (double < 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(9, out int _int_spacingY))
            {
                if (_int_spacingY >= 0)
                    spacingY = _int_spacingY;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Y-Spacing input is not valid (int < 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(9, out string _str_spacingY))
            {
                if (double.TryParse(_str_spacingY, out double _double_spacingY) && _double_spacingY >= 0)
                    spacingY = _double_spacingY;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Y-Spacing input is not valid (string parse failed or < 0).");
                    return;
                }
            }

            // Counts accept int first, then a double rounded to the nearest whole number, then a
            // string tried as int before double. A double such as 0.4 rounds to 0 columns and is
            // refused.
            int columns = -1;
            // An int goes straight through when it is above zero, so 3 gives three columns.
            if (DA.TryGetItem(10, out int _columns))
            {
                if (_columns > 0)
                    columns = _columns;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The # Columns input is not valid (int <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(10, out double _double_columns))
            {
                // Math.Round rounds halves to the even number by default: 2.5 gives 2, 3.5 gives
                // 4, and 0.5 gives 0, which is refused. The rounded value is cast to int only
                // after it has passed the check.
                if (Math.Round(_double_columns) > 0)
                    columns = (int)Math.Round(_double_columns);
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The # Columns input is not valid (double <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(10, out string _str_columns))
            {
                // Parsing as int first keeps "3" exact. A string such as "2.6" fails int.TryParse,
                // is read as a double and rounds to 3.
                if (int.TryParse(_str_columns, out int _int_columns) && _int_columns > 0)
                    columns = _int_columns;
                else if (double.TryParse(_str_columns, out double _double_columns_from_str) && Math.Round(_double_columns_from_str) > 0)
                    columns = (int)Math.Round(_double_columns_from_str);
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The # Columns input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                // Unlike rows, a column count that cannot be read is an error, because # Columns
                // is not optional.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid input type found for # Columns.");
                return;
            }

            // Uses the same int, double and string cascade as columns.
            int rows = -1;
            if (DA.TryGetItem(11, out int _rows))
            {
                if (_rows > 0)
                    rows = _rows;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The # Rows input is not valid (int <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(11, out double _double_rows))
            {
                if (Math.Round(_double_rows) > 0)
                    rows = (int)Math.Round(_double_rows);
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The # Rows input is not valid (double <= 0).");
                    return;
                }
            }
            else if (DA.TryGetItem(11, out string _str_rows))
            {
                if (int.TryParse(_str_rows, out int _int_rows) && _int_rows > 0)
                    rows = _int_rows;
                else if (double.TryParse(_str_rows, out double _double_rows_from_str) && Math.Round(_double_rows_from_str) > 0)
                    rows = (int)Math.Round(_double_rows_from_str);
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The # Rows input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                // Falls back to a single row when no type fits, which matches the optional flag on
                // input 11.
                rows = 1;
            }

            // geometricStartX is the left edge of the first hole, chosen so the whole row of holes
            // is centred on the plate. For example, with length 250, 3 columns, 15 mm holes and a
            // 10 mm gap, the span is 3×15 + 2×10 = 65, so the edge is 125 − 32.5 = 92.5.
            double geometricStartX = plateLength / 2 - (columns - 1) * spacingX / 2 - columns * holeLength / 2;
            // Moving by half a hole turns the edge into the first centre: 92.5 + 7.5 = 100 in that
            // example. With one column the first centre is the plate midpoint, 125.
            double startX          = geometricStartX + holeLength / 2;
            // The first centre, hole length, count and gap are passed to PerforationArrangement.
            // The sequence it returns is copied into a list before being stored in the Geometry
            // object.
            var centresX = PerforationArrangement.CentresX(holeLength, startX, columns, spacingX).ToList();

            // This is the same centring along Y. With the defaults (width 100, one row, 15 mm
            // height, 0 gap) the edge is 50 − 0 − 7.5 = 42.5 and the centre is 50.
            double geometricStartY = plateWidth / 2 - (rows - 1) * spacingY / 2 - rows * holeHeight / 2;
            double startY          = geometricStartY + holeHeight / 2;
            var centresY = PerforationArrangement.CentresY(holeHeight, startY, rows, spacingY).ToList();

            // The argument order must match the Geometry constructor. Column and row counts are
            // passed alongside the centre lists built from them.
            var geometry = new Geometry(plateLength, plateWidth, thickness, E, poissonRatio, holeAspectRatio, holeLength, holeHeight, columns, rows, centresX, centresY);

            // The object goes out through a generic parameter, so downstream components receive
            // the Geometry instance itself.
            DA.SetData(0, geometry);
        }

        /// <summary>
        /// Grasshopper uses this GUID to find the component in saved definitions. Changing it makes
        /// files that already use the component lose track of it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("49d0de6b-c658-4bea-b689-aec87ebc9df2");
    }
}
