/*
 * Exercises every job end to end through a Definition, which holds the plugin's six components
 * wired with the sliders and value lists a user would place. Most tests first run Optimise through
 * the Optimised helper; Deconstruct, Undo and Materialize then read the geometry and history it
 * produced. Inputs are changed with Definition.Type, and each change must be followed by
 * NewSolution before outputs or messages are read.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;
using SelriZa;
using Xunit;

namespace Abalone.Tests
{
    /// <summary>One test a job, through the components as a user places and wires them.</summary>
    public class JobTests
    {
        /// <summary>
        /// Sets the iteration slider wired to Optimise's input 1 and solves once. The cast throws
        /// if that input's first source is not a number slider.
        /// </summary>
        private static Definition Optimised(int iterations)
        {
            var definition = new Definition();
            ((GH_NumberSlider)definition.Optimise.Params.Input[1].Sources[0]).SetSliderValue(iterations);
            definition.Document.NewSolution();
            return definition;
        }

        [Fact]
        public void HostFindsThePluginAndItsSixComponents()
        {
            var info = new AbaloneInfo();
            // The plugin info must report this exact name, version string and author name.
            Assert.Equal(("Abalone", "version 0.0.3", "Dr.Jane Doe"), (info.Name, info.Version, info.AuthorName));
            var definition = Optimised(1);
            // Definition.Components holds the six components in this subcategory order; InputTests
            // indexes the same list by position.
            Assert.Equal(new[] { "Setup", "Setup", "Optimize", "Optimize", "Plot", "Plot" }, definition.Components.Select(c => c.SubCategory));
            Assert.All(definition.Components, c =>
            {
                Assert.Equal("Abalone", c.Category);
                // Every component's toolbar icon is 24 pixels wide, and its message must start
                // with the plugin version.
                Assert.Equal(24, c.ToolbarIcon.Width);
                Assert.StartsWith(info.Version, c.Message);
            });
            // Undo is shown on the secondary toolbar row and Optimise on the primary row.
            Assert.Equal(GH_Exposure.secondary, definition.Undo.Exposure);
            Assert.Equal(GH_Exposure.primary, definition.Optimise.Exposure);
        }

        [Fact]
        public void InitialGeometryCentresTheHolesAndStopsOnABadValue()
        {
            var definition = new Definition();
            // Per the InputTests messages, input 8 is the X-Spacing and input 10 the number of
            // columns. The two centres are 35 apart and symmetric about 125, which is half the 250
            // plate length measured in the Materialize test.
            Definition.Type(definition.Initial, 8, 20.0);
            Definition.Type(definition.Initial, 10, 2);
            definition.Document.NewSolution();
            var geometry = Definition.Output<Geometry>(definition.Initial);
            Assert.Equal(new[] { 107.5, 142.5 }, geometry.c_x);
            Assert.Equal(new[] { 50.0 }, geometry.c_y);

            // A plate length of zero must clear the earlier geometry from the output, not only add
            // a message.
            Definition.Type(definition.Initial, 0, 0.0);
            definition.Document.NewSolution();
            Assert.Equal("The plate length input is not valid (double <= 0).", Definition.Error(definition.Initial));
            Assert.Empty(definition.Initial.Params.Output[0].VolatileData.AllData());
        }

        [Fact]
        public void ConstraintsGiveTheirSummaryAndRefuseMaxBelowMin()
        {
            var definition = new Definition();
            definition.Document.NewSolution();
            var constraints = Definition.Output<Constraints>(definition.Constraints);
            // These are the defaults produced when no Constraints input is changed.
            Assert.Equal((1.0, 10.0, 100.0, 50.0), (constraints.A_min, constraints.h_min, constraints.s_x_max, constraints.s_y_max));
            Assert.StartsWith("Geometrical constraints:\nPerforations not smaller than 1mm^2 or 10mm in height,", constraints.ToString());

            // Input 6 appears to be the minimum y-spacing; setting it to 5.0, which is above the
            // default maximum of 50, is what triggers the error.
            Definition.Type(definition.Constraints, 6, 5.0);
            definition.Document.NewSolution();
            Assert.Equal("The maximum y-spacing specified is less than the minimum y-spacing specified.", Definition.Error(definition.Constraints));
        }

        [Fact]
        public void OptimiseAddsItsControlsAndRecordsOneEntryPerAcceptedStep()
        {
            var definition = Optimised(4);
            var inputs = definition.Optimise.Params.Input;
            // Optimise adds its own controls: an iteration slider on input 1, a cooling-schedule
            // list on input 5 whose items follow the CoolingSchedule order, an Efficiency Mode
            // source on input 8, and a k slider on input 9 that starts at 3.
            Assert.IsType<GH_NumberSlider>(inputs[1].Sources.Single());
            Assert.Equal(new[] { "Linear", "Exponential", "Logarithmic", "Reciprocal", "Quadratic" }, ((GH_ValueList)inputs[5].Sources.Single()).ListItems.Select(i => i.Name));
            Assert.Equal("Efficiency Mode", inputs[8].Sources.Single().NickName);
            Assert.Equal(3.0, ((GH_NumberSlider)inputs[9].Sources.Single()).Slider.Value);

            Assert.Empty(Definition.Error(definition.Optimise));
            var history = Definition.Output<Geometry>(definition.Optimise).history;
            // With 4 iterations, between 1 and 4 steps may be accepted, and the history keys must
            // run 0, 1, 2 … with no gaps.
            Assert.InRange(history.Count, 1, 4);
            Assert.Equal(Enumerable.Range(0, history.Count), history.Keys);
            Assert.All(history.Values, step => Assert.Contains(step.Rule, new[] { ShapeRuleName.R, ShapeRuleName.C, ShapeRuleName.S, ShapeRuleName.G }));
            // The first entry must differ from the default single 15-long hole, so the first step
            // really changes the layout.
            Assert.NotEqual((1, 1, 15.0), (history[0].NRows, history[0].NCols, history[0].HoleLength));
            var (output, last) = (Definition.Output<Geometry>(definition.Optimise), history[history.Count - 1]);
            // The returned geometry is exactly the last accepted step: same hole size, counts and
            // x-centres.
            Assert.Equal((last.HoleLength, last.HoleHeight, last.NRows, last.NCols), (output.l, output.h, output.n_r, output.n_c));
            Assert.Equal(last.XCentres, output.c_x);
        }

        [Fact]
        public void DeconstructGivesOneStepOrEveryStepAndWarnsWithoutHistory()
        {
            var definition = Optimised(4);
            var history = Definition.Output<Geometry>(definition.Optimise).history;
            // By default Deconstruct shows step 0: output 0 gives the hole length, output 2 the
            // rows, output 10 the rule, and output 6 one item per hole.
            Assert.Equal(history[0].NRows, Definition.Output<int>(definition.Deconstruct, 2));
            Assert.Equal(history[0].HoleLength, Definition.Output<double>(definition.Deconstruct, 0));
            Assert.Equal(history[0].Rule, Definition.Output<ShapeRuleName>(definition.Deconstruct, 10));
            Assert.Equal(history[0].NRows * history[0].NCols, definition.Deconstruct.Params.Output[6].VolatileData.AllData().Count());

            // With input 1 set through the value-less overload, Deconstruct gives every step
            // instead: one item per step on output 7, and one data-tree branch per step on outputs
            // 6 and 9.
            Definition.Type(definition.Deconstruct, 1);
            definition.Document.NewSolution();
            Assert.Equal(history.Count, definition.Deconstruct.Params.Output[7].VolatileData.AllData().Count());
            Assert.Equal(history.Count, definition.Deconstruct.Params.Output[6].VolatileData.Paths.Count);
            Assert.Equal(history.Count, definition.Deconstruct.Params.Output[9].VolatileData.Paths.Count);

            // A geometry with no history, like Initial's, yields only a warning, not an error.
            Definition.Type(definition.Deconstruct, 0, Definition.Output<Geometry>(definition.Initial));
            definition.Document.NewSolution();
            Assert.Equal(new[] { "The Geometry input has no history." }, definition.Deconstruct.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void UndoRollsBackStepsAndPastTheHistoryLeavesNoHoles()
        {
            var definition = Optimised(4);
            var history = Definition.Output<Geometry>(definition.Optimise).history;
            // Undo's slider starts at 1, so by default one entry is dropped from the history; the
            // test expects the column count to match the last step.
            Assert.Equal(1.0, ((GH_NumberSlider)definition.Undo.Params.Input[1].Sources.Single()).Slider.Value);
            var undone = Definition.Output<Geometry>(definition.Undo);
            Assert.Equal(history.Count - 1, undone.history.Count);
            Assert.Equal(history[history.Count - 1].NCols, undone.n_c);

            // Undoing 2 steps restores the hole size, column count and centres recorded at index
            // Count−2.
            Definition.Type(definition.Undo, 1, 2);
            definition.Document.NewSolution();
            undone = Definition.Output<Geometry>(definition.Undo);
            var restored = history[history.Count - 2];
            Assert.Equal((restored.HoleLength, restored.HoleHeight, restored.NCols), (undone.l, undone.h, undone.n_c));
            Assert.Equal(restored.XCentres, undone.c_x);

            // Undoing 0 keeps every history entry.
            Definition.Type(definition.Undo, 1, 0);
            definition.Document.NewSolution();
            Assert.Equal(history.Count, Definition.Output<Geometry>(definition.Undo).history.Count);

            // Undoing more steps than exist leaves a plate with no columns, rows, centres or
            // history, rather than raising an error.
            Definition.Type(definition.Undo, 1, 99);
            definition.Document.NewSolution();
            undone = Definition.Output<Geometry>(definition.Undo);
            Assert.Equal((0, 0, 0, 0), (undone.n_c, undone.n_r, undone.c_x.Length, undone.history.Count));
        }

        [Fact]
        public void MaterializeCutsTheLastStepsHolesOrGivesThePlainPlate()
        {
            var definition = Optimised(4);
            var history = Definition.Output<Geometry>(definition.Optimise).history;
            var last = history[history.Count - 1];
            // Output 0 is a Brep with one cut-out per hole of the last step, on a box 250 long;
            // the first cut-out's height matches the hole height to 6 decimal places. Output 1 is
            // a mesh with the same number of cut-outs.
            var brep = Definition.Output<Brep>(definition.Materialize, 0);
            Assert.Equal(last.NRows * last.NCols, brep.CutOuts.Count);
            Assert.Equal(250, brep.Box.X.Length);
            Assert.Equal(last.HoleHeight, brep.CutOuts[0].Y.Length, 6);
            Assert.Equal(last.NRows * last.NCols, Definition.Output<Mesh>(definition.Materialize, 1).CutOuts.Count);

            // A geometry with no history gives the plain plate, with no cut-outs on either output.
            Definition.Type(definition.Materialize, 0, Definition.Output<Geometry>(definition.Initial));
            definition.Document.NewSolution();
            Assert.Empty(Definition.Output<Brep>(definition.Materialize, 0).CutOuts);
            Assert.Empty(Definition.Output<Mesh>(definition.Materialize, 1).CutOuts);
        }
    }
}
