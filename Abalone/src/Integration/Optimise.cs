/*
 * Runs a seeded shape-annealing optimisation of a perforated plate layout as a Grasshopper
 * component and outputs the resulting geometry. When the component joins a document,
 * AddedToDocument wires sliders and value lists into the iteration, cooling, efficiency-mode and k
 * inputs that have no source. SolveInstance reads and range-checks every input and stops with an
 * error message at the first bad one. It then checks the starting geometry against the constraints
 * in a fixed order. If all checks pass, it repeatedly builds a PerforationStep from the current
 * geometry and one shared Random, records each step whose efficiency differs from the previous
 * one, and copies the last recorded hole sizes, counts and centres onto the output geometry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Abalone.Properties;
using SelriZa;
using System.Linq;
using System.Runtime.InteropServices;
using Grasshopper.Kernel.Special;

namespace Abalone.Integration
{
    /// <summary>
    /// Inputs are addressed by position (0 to 9) everywhere, so the order in RegisterInputParams
    /// must match the indices used in AddedToDocument and SolveInstance.
    /// </summary>
    public class Optimise : BaseComponent
    {
        /// <summary>
        /// The base constructor receives the name, nickname, description string, category, exposure
        /// and icon shown here.
        /// </summary>
        public Optimise() : base("Optimise", "Optimise", "Optise", ComponentCategory.Optimize, GH_Exposure.primary, Abalone.Properties.Resources.icon_optimize)
        { }

        /// <summary>
        /// Each block adds a control only when its input has no source, so an input that already
        /// has a wire is left as it is.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            // Input 1 (Max # Iterations) gets an integer slider from 1 to 10 that starts at 1.
            if (Params.Input[1].SourceCount == 0)
            {
                // Expiring and redoing the layout first makes the input grip pivots current before
                // they are read to place the new control.
                Attributes.ExpireLayout();
                Attributes.PerformLayout();
                GH_NumberSlider slider = new GH_NumberSlider();
                slider.CreateAttributes();
                document.AddObject(slider, false);
                Params.Input[1].AddSource(slider);
                slider.Slider.Minimum = 1;
                slider.Slider.Maximum = 10;
                // Zero decimal places keeps the slider on whole numbers, matching the integer
                // input it feeds.
                slider.Slider.DecimalPlaces = 0;
                slider.SetSliderValue(1);
                PointF point = Params.Input[1].Attributes.Pivot;
                // Places the slider 300 units to the left of the input grip and 10 units higher on
                // the canvas.
                slider.Attributes.Pivot = new PointF(point.X - 300, point.Y - 10);
            }

            // Input 5 (Cooling Function) gets a value list of the CoolingSchedule names with
            // Default left out.
            if (Params.Input[5].SourceCount == 0)
            {
                Attributes.ExpireLayout();
                Attributes.PerformLayout();
                GH_ValueList valuelist = new GH_ValueList();
                // Clears whatever items the new list starts with, so only the names added below
                // appear.
                valuelist.ListItems.Clear();
                int i = 0;
                // Item values are consecutive positions among the kept names, counted from 0 and
                // not read from the enum; e.g. names A, Default, B give A the value 0 and B the
                // value 1.
                foreach (var e  in Enum.GetNames(typeof(CoolingSchedule)))
                {
                    if (e != "Default")
                    {
                        valuelist.ListItems.Add(new GH_ValueListItem(e, i.ToString()));
                        i++;
                    }
                }
                valuelist.CreateAttributes();
                // The NickName is the label the list shows on the canvas.
                valuelist.NickName = "Cooling function";
                document.AddObject(valuelist, false);
                Params.Input[5].AddSource(valuelist);
                var point = Params.Input[5].Attributes.Pivot;
                valuelist.Attributes.Pivot = new PointF(point.X - 200, point.Y - 11);
            }

            // Input 8 (Efficiency Mode) gets a value list of every EfficiencyMode name, Default
            // included, each valued by its position from 0.
            if (Params.Input[8].SourceCount == 0)
            {
                Attributes.ExpireLayout();
                Attributes.PerformLayout();
                GH_ValueList valuelist = new GH_ValueList();
                valuelist.ListItems.Clear();
                int i = 0;
                foreach (var e in Enum.GetNames(typeof(EfficiencyMode)))
                {
                    valuelist.ListItems.Add(new GH_ValueListItem(e, i.ToString()));
                    i++;
                }
                valuelist.CreateAttributes();
                valuelist.NickName = "Efficiency Mode";
                document.AddObject(valuelist, false);
                Params.Input[8].AddSource(valuelist);
                var point = Params.Input[8].Attributes.Pivot;
                valuelist.Attributes.Pivot = new PointF(point.X - 200, point.Y - 11);

            }

            // Input 9 (k) gets an integer slider from 1 to 5 that starts at 3, the same range
            // SolveInstance accepts and the same value the local k starts with.
            if (Params.Input[9].SourceCount == 0)
            {
                Attributes.ExpireLayout();
                Attributes.PerformLayout();
                GH_NumberSlider slider = new GH_NumberSlider();
                slider.CreateAttributes();
                document.AddObject(slider, false);
                Params.Input[9].AddSource(slider);
                slider.Slider.Minimum = 1;
                slider.Slider.Maximum = 5;
                slider.Slider.DecimalPlaces = 0;
                slider.SetSliderValue(3);
                PointF point = Params.Input[9].Attributes.Pivot;
                slider.Attributes.Pivot = new PointF(point.X - 300, point.Y - 10);
            }
            base.AddedToDocument(document);
        }

        /// <summary>
        /// Registers ten inputs at positions 0 to 9; inserting or reordering one shifts every later
        /// index used elsewhere in the class.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Default seed 1; SolveInstance rejects a seed of 0 or less.
            pManager.AddIntegerParameter("Random Seed", "Random Seed", "Change the Random Seed to generate a pool of optimised geometries to validate with HF FE.",  GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Max # Iterations", "Max # Iterations", "The maximum number of iterations until optimisation complete.\nNOTE: optimisation may complete in fewer iterations if no single rule can be applied in a given iteration.", GH_ParamAccess.item, 10);
            // Rules, Geometry and Constraints are registered with no default value.
            pManager.AddTextParameter("Rules", "Rules", "The rules considered in the optimise routine. R (add a row of perforations), C (add a column of perforations), S (shrink the perforation by 10%), G (grow the perforation by 10%).\nNOTE: the shrink rule can never be selected by the optimisation routine in the iteration after the selection of the grow rule, and vice-versa.\n", GH_ParamAccess.list);
            pManager.AddGenericParameter("Geometry", "Geometry", "The geometry to optimise.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Constraints", "Constraints", "The constraints from the Constraints component (valid at every iteration).", GH_ParamAccess.item);
            // The value list made in AddedToDocument feeds this input with its item values.
            pManager.AddIntegerParameter("Cooling Function", "Cooling Function (CF)", "The shape-annealing cooling function defined by the user. After rule application, the efficiency of the optimised geometry is compared to the result of the previous iteration.\nIt may be selected even if it is less efficient, subject to the ‘cooling function’.\nThis controls the probability that a less efficient result is selected as a function of iteration (0 – Linear, 1 – Exponential, 2 – Logarithmic, 3 – Reciprocal, 4 – Quadratic).\nThe user can control the ‘rate of cooling’ with two parameters; ‘Initial T’ and ‘Alpha’.\nTo visualise how the probability of acceptance varies with the number of iterations, use the x component.", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Initial T", "Initial T", "The ‘initial temperature’ of the cooling function. To visualise how this affects the cooling schedule over time (# iterations), use the x component.\n", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Alpha", "Alpha", "The ‘cooling rate’ of the cooling function. To visualise how this affects the cooling schedule over time (# iterations), use the x component.\n", GH_ParamAccess.item, 0.4);
            pManager.AddIntegerParameter("Efficiency Mode", "(Efficiency Mode)", "Objective function, i.e. the value that is maximised.\nDefault value:\nEfficiency = (Gross Plate Area/ Net Plate Area)*(Perforated Plate Capacity / Unperforated Plate Capacity)\n", GH_ParamAccess.item,  0);
            pManager.AddIntegerParameter("k", "(k)", "k controls the dependency of EfficiencyA on the number or columns, and EfficiencyB on the number of rows.", GH_ParamAccess.item, 3);

            // Only Efficiency Mode and k may be left empty. Their locals start at EfficiencyMode.Default
            // and 3.
            pManager[8].Optional = true;
            pManager[9].Optional = true;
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
        }

        /// <summary>
        /// The single output at index 0 receives the optimised Geometry through DA.SetData.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Optimised Geometry", "Optimised Geometry", "The optimised geometry.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Reads inputs 0 to 9 in order, then checks the geometry against the constraints, then
        /// runs the optimisation loop; any failure adds an error message and returns before output
        /// 0 is set.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // get random seed
            int rs = -1;
            // Tries the input as a double, then an int, then a string, and the first read that
            // succeeds decides; a read that succeeds with a value of 0 or less ends the solve
            // instead of falling through to the next type.
            double rs_d;
            if (GH_Converter.TryGetItem<double>(DA, 0, out rs_d)) {
                if (rs_d > 0)
                {
                    // The cast drops the fraction toward zero, so a seed of 2.7 becomes 2.
                    rs = (int)rs_d;
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Random Seed input is not valid (double <= 0).");
                    return;
                }
            }
            else
            {
                int rs_int;
                if (GH_Converter.TryGetItem<int>(DA, 0, out rs_int))
                {
                    if (rs_int > 0)
                    {
                        rs = rs_int;
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Random Seed input is not valid (int <= 0).");
                        return;
                    }
                }
                else
                {
                    string rs_s;
                    if (GH_Converter.TryGetItem<string>(DA, 0, out rs_s))
                    {
                        int rs_p;
                        // Int32.TryParse here accepts only whole-number text, so "2.5" is rejected
                        // while "2" gives seed 2.
                        if (Int32.TryParse(rs_s, out rs_p) && rs_p > 0)
                        {
                            rs = rs_p;
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Random Seed input is not valid (string parse failed or <= 0).");
                            return;
                        }
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid input type found for Random Seed.");
                        return;
                    }
                }
            }


            // get max iter
            int iter_m = -1;
            // Same double, int, string order as the seed; a double such as 7.9 becomes 7
            // iterations.
            double iter_m_d;
            if (GH_Converter.TryGetItem<double>(DA, 1, out iter_m_d))
            {
                if (iter_m_d > 0)
                {
                    iter_m = (int)iter_m_d;
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Max Iter input is not valid (double <= 0).");
                    return;
                }
            }
            else
            {
                int iter_m_int;
                if (GH_Converter.TryGetItem<int>(DA, 1, out iter_m_int))
                {
                    if (iter_m_int > 0)
                    {
                        iter_m = iter_m_int;
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Max Iter input is not valid (int <= 0).");
                        return;
                    }
                }
                else
                {
                    string iter_m_s;
                    if (GH_Converter.TryGetItem<string>(DA, 1, out iter_m_s))
                    {
                        int iter_m_p;
                        if (Int32.TryParse(iter_m_s, out iter_m_p) && iter_m_p > 0)
                        {
                            iter_m = iter_m_p;
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Max Iter input is not valid (string parse failed or <= 0).");
                            return;
                        }
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid input type found for Max Iter.");
                        return;
                    }
                }
            }

            // get rules
            List<string> rule_names;
            // The solve fails here only when the list read fails; an empty list then passes the
            // letter check, because All is true when there are no items.
            if (!GH_Converter.TryGetList<string>(DA, 2, out rule_names))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Rules input is not valid.");
                return;
            }
            // The accepted entries are the four rule letters, each in upper or lower case.
            List<string> valid_inputs = new List<string> { "R", "C", "S", "G", "r", "c", "s", "g" };
            if (!rule_names.All(x => valid_inputs.Contains(x)))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The only Rules input allowed are \"R\",\"C\",\"S\",\"G\" (including \"r\",\"c\",\"s\",\"g\").");
                return;
            }
            // Upper-casing makes "r" and "R" parse to the same ShapeRuleName, and the check above
            // means Enum.Parse receives only R, C, S or G.
            List<ShapeRuleName> rules = rule_names.Select(x => (ShapeRuleName)Enum.Parse(typeof(ShapeRuleName), x.ToUpperInvariant())).ToList();

            // get geometry
            Geometry geo_i;
            if (!GH_Converter.TryGetItem<Geometry>(DA, 3, out geo_i))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Initial Geometry input is not valid.");
                return;
            }

            // get constraints
            Constraints constraints;
            if (!GH_Converter.TryGetItem<Constraints>(DA, 4, out constraints))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Constraints input is not valid.");
                return;
            }

            // get cooling schedule
            CoolingSchedule cooling_schedule = CoolingSchedule.Quadratic;
            int cooling_schedule_num;
            // Only an integer read is tried here, and a missing or non-integer value is an error,
            // so the Quadratic starting value is always either replaced or never used.
            if (GH_Converter.TryGetItem<int>(DA, 5, out cooling_schedule_num))
            {
                // Enum.IsDefined checks the integer against the declared values of
                // CoolingSchedule, so an undeclared value is reported instead of being cast.
                if (Enum.IsDefined(typeof(CoolingSchedule), cooling_schedule_num))
                {
                    cooling_schedule = (CoolingSchedule)cooling_schedule_num;
                }
                else
                {
                    // The upper bound printed in the message is the largest CoolingSchedule value
                    // minus one.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Cooling Schedule input ({cooling_schedule_num}) is not valid.\n" +
                        $"Use integers between 0 and {(int)typeof(CoolingSchedule).GetEnumValues().Cast<CoolingSchedule>().Max() - 1}.");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Cooling Schedule input is missing or invalid (not an integer).");
                return;
            }

            // get initial T
            double T_i = double.NaN;
            double T_i_d;
            // Initial T must lie in 0 to 1 inclusive, with the same double, int, string order; an
            // int read therefore accepts only 0 or 1.
            if (GH_Converter.TryGetItem<double>(DA, 6, out T_i_d))
            {
                if (T_i_d >= 0 && T_i_d <= 1)
                {
                    T_i = T_i_d;
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Initial T input is not valid (0 <= double <= 1).");
                    return;
                }
            }
            else
            {
                int T_i_int;
                if (GH_Converter.TryGetItem<int>(DA, 6, out T_i_int))
                {
                    if (T_i_int >= 0 && T_i_int <= 1)
                    {
                        T_i = T_i_int;
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Initial T input is not valid (0 <= int <= 1).");
                        return;
                    }
                }
                else
                {
                    string T_i_s;
                    if (GH_Converter.TryGetItem<string>(DA, 6, out T_i_s))
                    {
                        double T_i_p;
                        // Double.TryParse uses the current culture, so the decimal separator in
                        // the text must match the machine's settings.
                        if (Double.TryParse(T_i_s, out T_i_p) && T_i_p >= 0 && T_i_p <= 1)
                        {
                            T_i = T_i_p;
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Initial T input is not valid (string parse failed or value < 0 or value > 1).");
                            return;
                        }
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid input type found for Initial T.");
                        return;
                    }
                }
            }

            // get cooling rate
            double alpha = double.NaN;
            double alpha_d;
            // Alpha follows the same 0 to 1 inclusive range and the same reading order as Initial
            // T.
            if (GH_Converter.TryGetItem<double>(DA, 7, out alpha_d))
            {
                if (alpha_d >= 0 && alpha_d <= 1)
                {
                    alpha = alpha_d;
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Alpha input is not valid (0 <= double <= 1).");
                    return;
                }
            }
            else
            {
                int alpha_int;
                if (GH_Converter.TryGetItem<int>(DA, 7, out alpha_int))
                {
                    if (alpha_int >= 0 && alpha_int <= 1)
                    {
                        alpha = alpha_int;
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Alpha input is not valid (0 <= int <= 1).");
                        return;
                    }
                }
                else
                {
                    string alpha_s;
                    if (GH_Converter.TryGetItem<string>(DA, 7, out alpha_s))
                    {
                        double alpha_p;
                        if (Double.TryParse(alpha_s, out alpha_p) && alpha_p >= 0 && alpha_p <= 1)
                        {
                            alpha = alpha_p;
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Alpha input is not valid (string parse failed or value < 0 or value > 1).");
                            return;
                        }
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid input type found for Alpha.");
                        return;
                    }
                }
            }

            // get efficiency mode
            EfficiencyMode efficiency_mode = EfficiencyMode.Default;
            int efficiency_mode_int;
            // If no value arrives, efficiency_mode stays EfficiencyMode.Default and no error is raised.
            if (GH_Converter.TryGetItem<int>(DA, 8, out efficiency_mode_int)) 
            {
                // As with the cooling schedule, an integer that is not a declared EfficiencyMode
                // value is reported; here the printed bound is the largest value itself.
                if (Enum.IsDefined(typeof(EfficiencyMode), efficiency_mode_int))
                {
                    efficiency_mode = (EfficiencyMode)efficiency_mode_int;
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The Efficiency Mode input ({efficiency_mode_int}) is not valid.\n" +
                        $"Use integers between 0 and {(int)typeof(EfficiencyMode).GetEnumValues().Cast<EfficiencyMode>().Max()}.");
                    return;
                }
            }

            // get k
            int k = 3;
            double k_d;
            // k must be 1 to 5 inclusive, and a double is range-checked before truncation, so 5.9
            // is rejected while 4.9 becomes 4.
            if (GH_Converter.TryGetItem<double>(DA, 9, out k_d))
            {
                if (k_d >= 1 && k_d <= 5)
                {
                    k = (int)k_d;
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The k input is not valid (1 <= integer <= 5).");
                    return;
                }
            }
            else
            {
                int k_int;
                if (GH_Converter.TryGetItem<int> (DA, 9, out k_int))
                {
                    if (k_int >= 1 && k_int <= 5)
                    {
                        k = k_int;
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The k input is not valid (1 <= integer <= 5).");
                        return;
                    }
                }
                else
                {
                    string k_s;
                    if (GH_Converter.TryGetItem<string>(DA, 9, out k_s))
                    {
                        int k_p;
                        if (Int32.TryParse(k_s, out k_p) && k_p >= 1 && k_p <= 5)
                        {
                            k = k_p;
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The k input is not valid (string parse failed or value < 1 or value > 5).");
                            return;
                        }
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid input type found for k.");
                        return;
                    }
                }
            }

            // checks on dimensions and spacing in constraints and initialisation
            if (geo_i.A < constraints.A_min)
            {
                // These checks form one else-if chain: only the first failing check is reported
                // per solve, and the optimisation in the final else runs only when every check
                // passes.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Area Error:\nPlate area is less than the minimum perforation area permitted");
                return;
            }
            else if (geo_i.h < constraints.h_min)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Height Error:\nInitial hole height ratio is smaller than the height limit");
                // A Blank-level message adds the two compared values beneath the error.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, $"Geo.h = {geo_i.h}, C.h_min = {constraints.h_min}");

                return;
            }
            else if (constraints.h_min > geo_i.y)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Height Error:\nThe minimum hole height exceeds the width of the plate");
                return;
            }
            else if (geo_i.l > geo_i.x)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Length Error:\nThe initial hole length exceeds the length of the plate." +
                    $"\nReduce the initial height ratio, which will reduce the initial hole length.");
                return;
            }
            else if (geo_i.h > geo_i.y)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Height Error:\nThe initial hole height exceeds the width of the plate." +
                    $"\nReduce the initial height ratio, which will reduce the initial hole height.");
                return;
            }
            // margin check
            else if ((geo_i.x - geo_i.n_c * geo_i.l) / 2 < constraints.s_x_o)
            {
                // The end margin is half the plate length left over by one row of holes; e.g. x =
                // 1000, n_c = 2 and l = 300 give (1000 − 600) / 2 = 200, which fails if s_x_o
                // exceeds 200.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Margin-x Error:\nThe hole in the initial setup encroaches too close to the loaded edge. Either:" +
                    $"\n(a) Reduce the initial height ratio, which will reduce the initial hole length" +
                    $"\n(b) Reduce the permissible margin s_x_o");
                return;
            }
            else if ((geo_i.y - geo_i.n_r * geo_i.h) / 2 < constraints.s_y_o)
            {
                // The same margin across the plate width; e.g. y = 400, n_r = 1 and h = 100 give
                // (400 − 100) / 2 = 150 against s_y_o.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Margin-y Error:\nThe hole in the initial setup encroaches too close to the unloaded edge. Either:" +
                    $"\n(a) Reduce the initial height ratio, which will reduce the initial hole height" +
                    $"\n(b) Reduce the permissible margin s_y_o");
                return;
            }

            // spacing check
            else if ((geo_i.n_c > 1) && 
                ((geo_i.x - geo_i.n_c * geo_i.l - 2 * constraints.s_x_o) / (geo_i.n_c - 1) < constraints.s_x_min))
            {
                // Spacing is the length left after the holes and both edge margins, shared among
                // n_c − 1 gaps; e.g. x = 1000, n_c = 3, l = 200 and s_x_o = 100 give (1000 − 600 −
                // 200) / 2 = 100. The n_c > 1 guard keeps the divisor from being zero.
                var setup_spacing = (geo_i.x - geo_i.n_c * geo_i.l - 2 * constraints.s_x_o) / (geo_i.n_c - 1);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Spacing-x Error:\nThe longitudinal (s_x_start) spacing in the initial setup locates perforations closer than the minimal permissible spacing.\n" +
                    $"Setup spacing is {setup_spacing}, Minimum spacing is {constraints.s_x_min}. Either:\n" + 
                    $"(a) Reduce the initial height ratio\n(b) Reduce the initial number of columns (n_c_0)\n(c) Reduce the minimum permissible spacing (C.s_x_min)");
                return;
            }
            else if ((geo_i.n_r > 1) && 
                ((geo_i.y - geo_i.n_r * geo_i.h - 2 * constraints.s_y_o) / (geo_i.n_r - 1) < constraints.s_y_min))
            {
                // Same spacing rule across the width, over n_r − 1 gaps between rows, with the n_r
                // > 1 guard against a zero divisor.
                var setup_spacing = (geo_i.y - geo_i.n_r * geo_i.h - 2 * constraints.s_y_o) / (geo_i.n_r - 1);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Spacing-y Error:\nThe longitudinal (s_y) spacing in the initial setup locates perforations closer than the minimal permissible spacing.\n" +
                    $"Setup spacing is {setup_spacing}, Minimum spacing is {constraints.s_y_min}. Either:\n" +
                    $"(a) Reduce the initial height ratio\n(b) Reduce the initial number of rows (n_r_0)\n(c) Reduce the minimum permissible spacing (C.s_y_min)");
                return;
            }
            else if (constraints.s_x_max > geo_i.x)
            {
                // The maximum spacing limits may not exceed the plate's own dimensions in x and y.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Spacing-x Error:\nThe maximum x-spacing specified exceeds the plate length. It should be equal to or less than the plate length.");
                return;
            }
            else if (constraints.s_y_max > geo_i.y)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Spacing-y Error:\nThe maximum y-spacing specified exceeds the plate width. It should be equal to or less than the plate width.");
                return;
            }
            // dimension check
            else if (Math.Abs(geo_i.r*geo_i.h - geo_i.l) > 1e-6)
            {
                // The 1e-6 tolerance allows for rounding; e.g. r = 2 and h = 50 require l to lie
                // within 1e-6 of 100.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Dimension Error:\nThe prescribed hole length should be equal to the product of the hole height (h) and the desired hole aspect ratio (r)");
                return;
            }
            // chack the hole is at the plate centre if there is only one hole
            else if (geo_i.n_c == 1 && geo_i.n_r == 1 && 
                ((!geo_i.c_x.SequenceEqual(new List<double> { geo_i.x / 2})) || (!geo_i.c_y.SequenceEqual(new List<double> { geo_i.y / 2 }))))
            {
                // SequenceEqual compares exact double values, so each centre list must hold
                // exactly one item equal to x/2 or y/2.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Initialisation Error:\nThere is one perforation which must be located at the plate centre.\nThis must be a list, i.e. c_x = [x/2] and c_y = [y/2].\n" +
                    $"(c_x = {String.Join(", ", geo_i.c_x)}, x/2 = {geo_i.x / 2})\n(c_y = {String.Join(", ", geo_i.c_y)}, y/2 = {geo_i.y / 2})");
                return;
            }
            else
            {
                // iter_count counts accepted steps and is also the geo.history key under which the
                // next accepted step is stored.
                var iter_count = 0;
                // get efficiency and predicted capacity from initial geometry
                (var c_A, var E_A) = Geometry.PredictedValues(geo_i, efficiency_mode, k);
                var E_A_p = E_A;
                // Entry 0 records the starting layout before any step; Rule R and an empty
                // RulesTried fill those fields.
                OptimizationResult result = new OptimizationResult()
                {
                    Rule = ShapeRuleName.R,
                    RulesTried = new List<ShapeRuleName>(),
                    PredictedCapacity = c_A,
                    Efficiency = E_A,
                    HoleLength = geo_i.l,
                    HoleHeight = geo_i.h,
                    NRows = geo_i.n_r,
                    NCols = geo_i.n_c,
                    XCentres = geo_i.c_x,
                    YCentres = geo_i.c_y,
                    HoleArea = geo_i.l * geo_i.h,
                    MinHoleArea = constraints.A_min,
                    MinHoleHeight = constraints.h_min
                };

                // geo is built from geo_i and handed to every PerforationStep; the loop adds to
                // its history, and the end of the method writes the final layout onto it.
                Geometry geo = new Geometry(geo_i);
                Dictionary<int, OptimizationResult> optimizedResults = new Dictionary<int, OptimizationResult>()
                {
                    {0, result }
                };
                // One Random seeded with rs is shared by every step, so the draws continue one
                // sequence across iterations instead of restarting at each one.
                var random = new Random(rs);
                while (iter_count < iter_m)
                {
                    // A new PerforationStep is built each iteration around the same geo,
                    // constraints, rules, cooling settings and Random.
                    var stepPerforation = new PerforationStep(geo, constraints, rules, cooling_schedule, alpha, T_i, random);
                    var stepResult = stepPerforation.StepForwards(iter_count, efficiency_mode, k);

                    // On the first pass the comparison uses the starting efficiency; after that it
                    // uses the step recorded last, stored under iter_count − 1 in geo.history.
                    if (iter_count > 0)                            
                    {
                        E_A_p = geo.history[iter_count-1].Efficiency;
                    }
                    var E_A_n = stepResult.Efficiency;
                    // A step whose efficiency exactly equals the previous one ends the loop
                    // without being recorded; otherwise the loop stops after iter_m accepted
                    // steps.
                    if (E_A_n == E_A_p)
                    {
                        break;
                    }
                    else
                    {
                        // Keys are added as 0, 1, 2 … with no gaps, which the Count - 1 lookups
                        // of Undo Geometry and Materialize Geometry rely on to find the latest entry.
                        geo.history.Add(iter_count, stepResult);
                        // optimizedResults holds the initial layout under 0 and each accepted step
                        // after it, so its highest key is the latest layout.
                        optimizedResults.Add(iter_count + 1, stepResult);
                        iter_count++;
                    }
                }

                // With keys 0 to n, Count − 1 is the newest entry; e.g. three accepted steps give
                // keys 0 to 3, Count 4 and key 3. If the first step already matched, Count is 1
                // and the starting layout under key 0 is used. Only l, h, n_r, n_c, c_x and c_y
                // are copied onto geo.
                geo.l = optimizedResults[optimizedResults.Count - 1].HoleLength;
                geo.h = optimizedResults[optimizedResults.Count - 1].HoleHeight;
                geo.n_r = optimizedResults[optimizedResults.Count - 1].NRows;
                geo.n_c = optimizedResults[optimizedResults.Count - 1].NCols;
                geo.c_x = optimizedResults[optimizedResults.Count - 1].XCentres;
                geo.c_y = optimizedResults[optimizedResults.Count - 1].YCentres;
                // The output is set only on this path; every earlier return leaves output 0 unset.
                DA.SetData(0, geo);
            }
        }

        /// <summary>
        /// Grasshopper identifies this component type by this fixed Guid, including in saved
        /// documents, so changing it stops existing files from finding the component.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("64135D4D-26E9-43DF-A28A-98AB29E4D7A0"); }
        }
    }
}
