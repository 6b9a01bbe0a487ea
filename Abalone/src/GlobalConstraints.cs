/*
 * Turns eight numeric inputs into one SelriZa.Constraints object, the only output of this
 * Grasshopper component. SolveInstance reads the inputs by index in the same order they are
 * registered. Each input may arrive as a double, an int or a text value, and it must be strictly
 * positive. After all eight are read, the method checks that each maximum spacing is not below its
 * minimum. It then passes the values to the Constraints constructor and sets the result as the
 * output. The first failure adds an error message and returns, so no object is produced for that
 * solution.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Linq;

namespace Abalone
{
    /// <summary>
    /// A component with no fields of its own. Every run of SolveInstance works only from the
    /// current input values, so one run carries nothing over to the next.
    /// </summary>
    public class GlobalConstraints : BaseComponent
    {
        /// <summary>
        /// Initializes a new instance of the GlobalConstraints class.
        /// </summary>
        public GlobalConstraints()
          : base("Construct Constraints", "Constraints", "ConstructConstraints", ComponentCategory.Setup, GH_Exposure.primary, Abalone.Properties.Resources.icon_constraints)
        { }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The order of these registrations fixes the indices 0 to 7 that SolveInstance uses to
            // read each value. Inserting, removing or reordering a parameter means changing every
            // matching TryGetItem index below, or values will be read into the wrong variables.
            // Because every input has a default, an unconnected input still gives the component a
            // value.
            pManager.AddNumberParameter("Min Hole Area", "Min Hole Area", "Minimum hole area (mm^2) (Hole Length x Hole Height).", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Min Hole Height", "Min Hole Height", "Minimum hole height (mm) (size of hole in Y-direction).", GH_ParamAccess.item, 10.0);
            pManager.AddNumberParameter("Min X-Spacing", "Min X-Spacing", "Minimum size of gap (mm) between holes in the X co-ordinate direction (applicable when # Columns > 1).", GH_ParamAccess.item, 10.0);
            // The default of 100.0 is above the Min X-Spacing default of 10.0, so the
            // max-versus-min check passes when the component is first placed.
            pManager.AddNumberParameter("Max X-Spacing", "Max X-Spacing", "Maximum size of gap (mm) between holes in the X co-ordinate direction (applicable when # Columns > 1).", GH_ParamAccess.item, 100.0);
            // Margins are read and required to be positive, but no check compares them with the
            // spacings or the hole size.
            pManager.AddNumberParameter("X-Margin", "X-Margin", "Size of gap (mm) between uniformly compressed plate edge (plate width) and the nearest hole edge.", GH_ParamAccess.item, 10.0);
            pManager.AddNumberParameter("Min Y-Spacing", "Min Y-Spacing", "Minimum size of gap (mm) between holes in the Y co-ordinate direction (applicable when # Rows > 1).", GH_ParamAccess.item, 10.0);
            // The default of 50.0 is above the Min Y-Spacing default of 10.0, so the Y-spacing
            // check also passes with the defaults.
            pManager.AddNumberParameter("Max Y-Spacing", "Max Y-Spacing", "Maximum size of gap (mm) between holes in the Y co-ordinate direction (applicable when # Rows > 1).", GH_ParamAccess.item, 50.0);
            pManager.AddNumberParameter("Y-Margin", "Y-Margin", "Size of gap (mm) between unloaded plate edge (plate length) and the nearest hole edge.\r\n", GH_ParamAccess.item, 10.0);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // This is a generic parameter because the output is an SelriZa.Constraints
            // object, which later components read as a whole.
            pManager.AddGenericParameter("Constraints", "Constraints", "Constraints object containing all relevant geometrical constraints.", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Get inputs
            double minHoleArea = Double.NaN;
            // The same three-step lookup is used for all eight inputs: try a double first, then an
            // int, then a string. Only the first attempt that succeeds decides which branch checks
            // the value. The later types are tried only when the earlier attempts return false.
            if (GH_Converter.TryGetItem<double>(DA, 0, out double _minHoleArea))
            {
                // The test is a strict greater-than, so 0.0 is rejected along with negatives. A
                // NaN value also fails the comparison and goes to the error branch.
                if (_minHoleArea > 0.0)
                    minHoleArea = _minHoleArea;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Min Hole Area input is not valid (double <= 0).");
                    // Returning here leaves the output unset, so nothing downstream receives a
                    // Constraints object for this solution.
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<int>(DA, 0, out int _minHoleAreaInt))
            {
                // The int is widened to double on assignment. For example, an int 5 becomes 5.0
                // and is handled the same as a double input of 5.0.
                if (_minHoleAreaInt > 0)
                    minHoleArea = _minHoleAreaInt;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Min Hole Area input is not valid (int <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<string>(DA, 0, out string _minHoleAreaString))
            {
                // Double.TryParse with no culture argument uses the current culture. A text such
                // as "1,5" may therefore parse to 1.5 or fail, depending on the machine's
                // settings. The message does not say which of the two conditions failed.
                if (Double.TryParse(_minHoleAreaString, out double _minHoleAreaParsed) && _minHoleAreaParsed > 0)
                    minHoleArea = _minHoleAreaParsed;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Min Hole Area input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                // This branch runs only when the input cannot be read as a double, an int or a
                // string.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"No valid input type found for Min Hole Area.");
                return;
            }

            // NaN only marks "not yet set". Every branch of the block below either assigns a
            // positive value or returns, so NaN never reaches the constructor.
            double minHoleHeight = Double.NaN;
            // Index 1 must stay aligned with the second registered parameter, Min Hole Height.
            if (GH_Converter.TryGetItem<double>(DA, 1, out double _minHoleHeight))
            {
                if (_minHoleHeight > 0.0)
                    minHoleHeight = _minHoleHeight;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Min Hole Height input is not valid (double <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<int>(DA, 1, out int _minHoleHeightInt))
            {
                if (_minHoleHeightInt > 0)
                    minHoleHeight = _minHoleHeightInt;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Min Hole Height input is not valid (int <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<string>(DA, 1, out string _minHoleHeightString))
            {
                if (Double.TryParse(_minHoleHeightString, out double _minHoleHeightParsed) && _minHoleHeightParsed > 0)
                    minHoleHeight = _minHoleHeightParsed;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Min Hole Height input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"No valid input type found for Min Hole Height.");
                return;
            }

            // Index 2 reads Min X-Spacing. It is compared with maxXSpacing after all the inputs
            // have been read.
            double minXSpacing = Double.NaN;
            if (GH_Converter.TryGetItem<double>(DA, 2, out double _minXSpacing))
            {
                if (_minXSpacing > 0.0)
                    minXSpacing = _minXSpacing;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Min X-Spacing input is not valid (double <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<int>(DA, 2, out int _minXSpacingInt))
            {
                if (_minXSpacingInt > 0)
                    minXSpacing = _minXSpacingInt;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Min X-Spacing input is not valid (int <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<string>(DA, 2, out string _minXSpacingString))
            {
                if (Double.TryParse(_minXSpacingString, out double _minXSpacingParsed) && _minXSpacingParsed > 0)
                    minXSpacing = _minXSpacingParsed;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Min X-Spacing input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"No valid input type found for Min X-Spacing.");
                return;
            }

            // Index 3 reads Max X-Spacing. Like the minimum, it must be strictly positive before
            // the range check runs.
            double maxXSpacing = Double.NaN;
            if (GH_Converter.TryGetItem<double>(DA, 3, out double _maxXSpacing))
            {
                if (_maxXSpacing > 0.0)
                    maxXSpacing = _maxXSpacing;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Max X-Spacing input is not valid (double <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<int>(DA, 3, out int _maxXSpacingInt))
            {
                if (_maxXSpacingInt > 0)
                    maxXSpacing = _maxXSpacingInt;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Max X-Spacing input is not valid (int <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<string>(DA, 3, out string _maxXSpacingString))
            {
                if (Double.TryParse(_maxXSpacingString, out double _maxXSpacingParsed) && _maxXSpacingParsed > 0)
                    maxXSpacing = _maxXSpacingParsed;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Max X-Spacing input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"No valid input type found for Max X-Spacing.");
                return;
            }

            // Index 4 reads X-Margin. It is validated only for positivity.
            double xMargin = Double.NaN;
            if (GH_Converter.TryGetItem<double>(DA, 4, out double _xMargin))
            {
                if (_xMargin > 0.0)
                    xMargin = _xMargin;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The X-Margin input is not valid (double <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<int>(DA, 4, out int _xMarginInt))
            {
                if (_xMarginInt > 0)
                    xMargin = _xMarginInt;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The X-Margin input is not valid (int <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<string>(DA, 4, out string _xMarginString))
            {
                if (Double.TryParse(_xMarginString, out double _xMarginParsed) && _xMarginParsed > 0)
                    xMargin = _xMarginParsed;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The X-Margin input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"No valid input type found for X-Margin.");
                return;
            }

            // Index 5 reads Min Y-Spacing, which is paired with index 6 in the Y range check.
            double minYSpacing = Double.NaN;
            if (GH_Converter.TryGetItem<double>(DA, 5, out double _minYSpacing))
            {
                if (_minYSpacing > 0.0)
                    minYSpacing = _minYSpacing;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Min Y-Spacing input is not valid (double <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<int>(DA, 5, out int _minYSpacingInt))
            {
                if (_minYSpacingInt > 0)
                    minYSpacing = _minYSpacingInt;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Min Y-Spacing input is not valid (int <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<string>(DA, 5, out string _minYSpacingString))
            {
                if (Double.TryParse(_minYSpacingString, out double _minYSpacingParsed) && _minYSpacingParsed > 0)
                    minYSpacing = _minYSpacingParsed;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Min Y-Spacing input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"No valid input type found for Min Y-Spacing.");
                return;
            }

            // Index 6 reads Max Y-Spacing.
            double maxYSpacing = Double.NaN;
            if (GH_Converter.TryGetItem<double>(DA, 6, out double _maxYSpacing))
            {
                if (_maxYSpacing > 0.0)
                    maxYSpacing = _maxYSpacing;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Max Y-Spacing input is not valid (double <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<int>(DA, 6, out int _maxYSpacingInt))
            {
                if (_maxYSpacingInt > 0)
                    maxYSpacing = _maxYSpacingInt;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Max Y-Spacing input is not valid (int <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<string>(DA, 6, out string _maxYSpacingString))
            {
                if (Double.TryParse(_maxYSpacingString, out double _maxYSpacingParsed) && _maxYSpacingParsed > 0)
                    maxYSpacing = _maxYSpacingParsed;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Max Y-Spacing input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"No valid input type found for Max Y-Spacing.");
                return;
            }

            // Index 7 reads Y-Margin, the last input. Once it is read, all eight variables hold
            // positive values.
            double yMargin = Double.NaN;
            if (GH_Converter.TryGetItem<double>(DA, 7, out double _yMargin))
            {
                if (_yMargin > 0.0)
                    yMargin = _yMargin;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Y-Margin input is not valid (double <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<int>(DA, 7, out int _yMarginInt))
            {
                if (_yMarginInt > 0)
                    yMargin = _yMarginInt;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Y-Margin input is not valid (int <= 0).");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem<string>(DA, 7, out string _yMarginString))
            {
                if (Double.TryParse(_yMarginString, out double _yMarginParsed) && _yMarginParsed > 0)
                    yMargin = _yMarginParsed;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Y-Margin input is not valid (string parse failed or <= 0).");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"No valid input type found for Y-Margin.");
                return;
            }

            //Validate inputs
            if (maxXSpacing < minXSpacing)
            {
                // The comparison is strict, so equal values pass. For example, min 10 and max 10
                // is accepted, while min 20 and max 10 ends here.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The maximum x-spacing specified is less than the minimum x-spacing specified.");
                return;
            }
            else if (maxYSpacing < minYSpacing)
            {
                // The Y pair is checked only when the X pair is valid. If both pairs are inverted,
                // the user sees only the X message until it is corrected.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The maximum y-spacing specified is less than the minimum y-spacing specified.");
                return;
            }

            //Construct output 
            SelriZa.Constraints constraints = new SelriZa.Constraints(minHoleArea, minHoleHeight, minXSpacing, maxXSpacing, xMargin, minYSpacing, maxYSpacing, yMargin);

            // The constructor call just above takes the values positionally, in the same order as
            // the inputs are registered. Swapping arguments there would compile but silently mix
            // up spacings and margins. The object is placed on output index 0, the single generic
            // output.
            DA.SetData(0, constraints);
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // The string is parsed on every access, but it always yields the same value. That
            // value is what identifies this component type.
            get { return new Guid("FE8BDFC3-FF28-4392-90BD-8345956C19E9"); }
        }
    }
}
