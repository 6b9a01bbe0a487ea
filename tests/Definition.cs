/*
 * Builds for tests the same definition the example builds. It adds the six components to one
 * document, wires Initial's and Constraints' first outputs into Optimise inputs 3 and 4, and types
 * the rules into Optimise input 2. It then feeds Optimise's first output to Deconstruct, Undo and
 * Materialize. Type replaces an input's wires with typed values, Output reads an output's single
 * item, and Error joins a component's error messages.
 */
using System.Linq;
using Abalone;
using Abalone.Integration;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Abalone.Tests
{
    /// <summary>The definition a user builds: the six components placed, Optimise wired to the rest.</summary>
    internal class Definition
    {
        /// <summary>
        /// Nothing is solved here: the components are placed with update set to false. Output and
        /// Error only read what the last NewSolution on Document left behind.
        /// </summary>
        internal readonly GH_Document Document = new GH_Document();
        internal readonly InitialGeometry Initial = new InitialGeometry();
        internal readonly GlobalConstraints Constraints = new GlobalConstraints();
        internal readonly Optimise Optimise = new Optimise();
        internal readonly DeconstructGeometry Deconstruct = new DeconstructGeometry();
        internal readonly UndoGeometry Undo = new UndoGeometry();
        internal readonly MaterializeGeometry Materialize = new MaterializeGeometry();

        internal Definition(params string[] rules)
        {
            foreach (var component in Components)
                Document.AddObject(component, false);
            Optimise.Params.Input[3].AddSource(Initial.Params.Output[0]);
            Optimise.Params.Input[4].AddSource(Constraints.Params.Output[0]);
            // With no rules given, the four rules the example types are used. Each rule becomes
            // one item in branch {0}.
            Type(Optimise, 2, rules.Length > 0 ? rules : new object[] { "R", "C", "S", "G" });
            foreach (var component in new GH_Component[] { Deconstruct, Undo, Materialize })
                component.Params.Input[0].AddSource(Optimise.Params.Output[0]);
        }

        /// <summary>
        /// Builds a new array on each read, in the same order the example places and prints the
        /// components.
        /// </summary>
        internal GH_Component[] Components => new GH_Component[] { Initial, Constraints, Optimise, Deconstruct, Undo, Materialize };

        /// <summary>Types values into an input in place of its wires, as a user would.</summary>
        internal static void Type(GH_Component component, int input, params object[] values)
        {
            var param = component.Params.Input[input];
            param.RemoveAllSources();
            param.PersistentData = new GH_Structure<IGH_Goo>();
            foreach (var value in values)
                param.PersistentData.Add(GH_Convert.ToGoo(value), new GH_Path(0));
        }

        /// <summary>
        /// Single throws unless the output holds exactly one item across all branches. If the item
        /// cannot be cast to T, the result is default(T) rather than an exception.
        /// </summary>
        internal static T Output<T>(GH_Component component, int output = 0) =>
            component.Params.Output[output].VolatileData.AllData().Single().CastTo(out T value) ? value : default;

        /// <summary>
        /// Gives an empty string when the last solve raised no error.
        /// </summary>
        internal static string Error(GH_Component component) =>
            string.Join("\n", component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
    }
}
