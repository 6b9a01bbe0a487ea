/*
 * Feeds a single bad value to one component input, or one broken setup to Optimise, and checks
 * that the component reports the exact error and leaves its first output empty. Each case builds a
 * fresh Definition, sets the input with Definition.Type, solves the document with NewSolution and
 * reads the message with Definition.Error. Cases are independent because no Definition is reused
 * between rows.
 */
using System.Linq;
using Grasshopper.Kernel;
using SelriZa;
using Xunit;

namespace Abalone.Tests
{
    /// <summary>The components' input checks and Optimise's setup checks, one bad value each.</summary>
    public class InputTests
    {
        /// <summary>
        /// Each row gives a component index into Definition.Components, an input index on that
        /// component, the bad value and the full expected message, so any change to a message's
        /// wording must be matched here.
        /// </summary>
        [Theory]
        [InlineData(0, 2, "abc", "The thickness input is not valid (string parse failed or <= 0).")]
        [InlineData(0, 3, null, "No valid input type found for Young's Modulus.")]
        [InlineData(0, 8, -1.0, "The X-Spacing input is not valid (double < 0).")]
        [InlineData(0, 10, 0, "The # Columns input is not valid (int <= 0).")]
        [InlineData(1, 4, 0, "The X-Margin input is not valid (double <= 0).")]
        [InlineData(1, 3, 5.0, "The maximum x-spacing specified is less than the minimum x-spacing specified.")]
        [InlineData(2, 0, 0, "The Random Seed input is not valid (double <= 0).")]
        [InlineData(2, 2, "X", "The only Rules input allowed are \"R\",\"C\",\"S\",\"G\" (including \"r\",\"c\",\"s\",\"g\").")]
        [InlineData(2, 2, null, "The Rules input is not valid.")]
        [InlineData(2, 3, "plate", "The Initial Geometry input is not valid.")]
        [InlineData(2, 5, 7, "The Cooling Schedule input (7) is not valid.\nUse integers between 0 and 4.")]
        [InlineData(2, 6, 2.0, "The Initial T input is not valid (0 <= double <= 1).")]
        [InlineData(2, 8, 5, "The Efficiency Mode input (5) is not valid.\nUse integers between 0 and 2.")]
        [InlineData(2, 9, "9", "The k input is not valid (string parse failed or value < 1 or value > 5).")]
        [InlineData(3, 1, 99, "The iter input is not valid (double parse is larger than the completed iterations.")]
        [InlineData(4, 1, -1, "The # Steps input is not valid (double < 0).")]
        [InlineData(5, 1, "many", "The U count input is not valid (string parse failed or <= 0).")]
        public void ABadInputStopsTheComponentWithItsMessage(int component, int input, object value, string message)
        {
            var definition = new Definition();
            var target = definition.Components[component];
            // A null value goes through the two-argument Definition.Type overload rather than
            // passing null as a value, which is how the Young's Modulus and Rules rows trigger
            // their "not valid" messages.
            if (value == null)
                Definition.Type(target, input);
            else
                Definition.Type(target, input, value);
            // The message is only present after the document is re-solved, so the check must come
            // after NewSolution.
            definition.Document.NewSolution();
            Assert.Equal(message, Definition.Error(target));
            // The component must also stop without emitting anything on output 0, not just report
            // the error.
            Assert.Empty(target.Params.Output[0].VolatileData.AllData());
        }

        [Fact]
        public void OptimiseGivesTheGeometryWithoutHistoryWhenNoStepIsAccepted()
        {
            // The Definition is built with "S" and Initial inputs 6 and 7 are set to 10.0;
            // Optimise is then expected to run without error yet return a geometry whose history
            // is empty.
            var definition = new Definition("S");
            Definition.Type(definition.Initial, 6, 10.0);
            Definition.Type(definition.Initial, 7, 10.0);
            definition.Document.NewSolution();
            Assert.Empty(Definition.Error(definition.Optimise));
            Assert.Empty(Definition.Output<Geometry>(definition.Optimise).history);
        }

        /// <summary>
        /// Each row breaks one constraint and expects Optimise to refuse with a message whose first
        /// words are checked. The r argument equals l/h in every row except the Dimension row,
        /// where r is 2 but 15/15 is 1. Only the Initialisation row moves the hole centre off 125.
        /// </summary>
        [Theory]
        [InlineData(15, 15, 1, 1, 1, 125, 30000, 10, 100, 50, "Area Error:")]
        [InlineData(15, 15, 1, 1, 1, 125, 1, 20, 100, 50, "Height Error:\nInitial hole height")]
        [InlineData(120, 120, 1, 1, 1, 125, 1, 110, 100, 50, "Height Error:\nThe minimum hole height")]
        [InlineData(300, 15, 20, 1, 1, 125, 1, 10, 100, 50, "Length Error:")]
        [InlineData(15, 120, 0.125, 1, 1, 125, 1, 10, 100, 50, "Height Error:\nThe initial hole height")]
        [InlineData(240, 15, 16, 1, 1, 125, 1, 10, 100, 50, "Margin-x Error:")]
        [InlineData(15, 90, 1 / 6.0, 1, 1, 125, 1, 10, 100, 50, "Margin-y Error:")]
        [InlineData(40, 40, 1, 5, 1, 125, 1, 10, 100, 50, "Spacing-x Error:\nThe longitudinal")]
        [InlineData(15, 15, 1, 1, 4, 125, 1, 10, 100, 50, "Spacing-y Error:\nThe longitudinal")]
        [InlineData(15, 15, 1, 1, 1, 125, 1, 10, 300, 50, "Spacing-x Error:\nThe maximum")]
        [InlineData(15, 15, 1, 1, 1, 125, 1, 10, 100, 150, "Spacing-y Error:\nThe maximum")]
        [InlineData(15, 15, 2, 1, 1, 125, 1, 10, 100, 50, "Dimension Error:")]
        [InlineData(15, 15, 1, 1, 1, 100, 1, 10, 100, 50, "Initialisation Error:")]
        public void OptimiseRefusesASetupThatBreaksAConstraint(double l, double h, double r, int n_c, int n_r, double c_x,
                                                               double A_min, double h_min, double s_x_max, double s_y_max, string message)
        {
            var definition = new Definition();
            // The plate arguments stay fixed, so only the hole size, counts and centres vary;
            // every column is placed at c_x and every row at a y-centre of 50.
            var geometry = new Geometry(250, 100, 1, 203400, 0.3, r, l, h, n_c, n_r, Enumerable.Repeat(c_x, n_c).ToList(), Enumerable.Repeat(50.0, n_r).ToList());
            Definition.Type(definition.Optimise, 3, geometry);
            // Judging by the defaults checked in JobTests, A_min is the first argument, h_min the
            // second, s_x_max the fourth and s_y_max the seventh.
            Definition.Type(definition.Optimise, 4, new Constraints(A_min, h_min, 10, s_x_max, 10, 10, s_y_max, 10));
            definition.Document.NewSolution();
            // StartsWith is used because these messages continue with case-specific text after the
            // checked prefix.
            Assert.StartsWith(message, Definition.Error(definition.Optimise));
            Assert.Empty(definition.Optimise.Params.Output[0].VolatileData.AllData());
        }
    }
}
