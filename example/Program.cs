// The start: does Grasshopper's part for the Abalone plug-in through the host stand-in in stubs/.
// It loads the plug-in, places its six components as a user would, applies the user's inputs
// (Component.Input=value), runs one solution and prints what each component shows.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// Returns 0 after printing every component's results, or 1 on the first argument that
        /// names no input, before anything is solved. Each argument is applied in order, so a later
        /// one for the same input wins.
        /// </summary>
        private static int Main(string[] args)
        {
            // Abalone.dll is looked for beside the running program, not in the working directory.
            var plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Abalone.dll"));
            // Single throws unless exactly one type in the plug-in derives from GH_AssemblyInfo.
            var info = (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Console.WriteLine($"{info.Name} {info.Version} (assembly {info.AssemblyVersion}): {info.Description}. {info.AuthorName}, {info.AuthorContact}");
            // Every concrete component type is created through its parameterless constructor. In
            // the stub, that constructor also registers the component's inputs and outputs, so
            // Params is filled here.
            var components = plugin.GetTypes().Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
            foreach (var component in components)
                Console.WriteLine($"  {component.Category} > {component.SubCategory} > {component.Name} ({component.Exposure}, icon {component.ToolbarIcon?.Width}x{component.ToolbarIcon?.Height})");

            // Throws if no component, or more than one, has that name.
            GH_Component Find(string name) => components.Single(c => c.Name == name);
            var order = new[] { "Initial Geometry", "Construct Constraints", "Optimise", "Deconstruct Geometry", "Undo Geometry", "Materialize Geometry" }.Select(Find).ToList();
            var document = new GH_Document();
            // Passing false defers solving until NewSolution below, after all wires and inputs are
            // set.
            order.ForEach(c => document.AddObject(c, false));
            var optimise = Find("Optimise");
            // Optimise inputs 3 and 4 take the first outputs of Initial Geometry and Construct
            // Constraints. Input 2 is typed as four text rules.
            optimise.Params.Input[3].AddSource(Find("Initial Geometry").Params.Output[0]);
            optimise.Params.Input[4].AddSource(Find("Construct Constraints").Params.Output[0]);
            Set(optimise.Params.Input[2], "R,C,S,G");
            // Skip(3) leaves the last three in order, Deconstruct, Undo and Materialize, each fed
            // Optimise's first output.
            foreach (var component in order.Skip(3))
                component.Params.Input[0].AddSource(optimise.Params.Output[0]);

            foreach (var arg in args)
            {
                // For "A.B=3", dot is 1 and equals is 3, so the component is "A", the input is "B"
                // and the value is "3". The first dot and the first '=' split the argument, so
                // component names cannot hold a dot and input names cannot hold '='. The value may
                // hold either.
                int equals = arg.IndexOf('='), dot = arg.IndexOf('.');
                var input = dot > 0 && equals > dot
                    ? components.SingleOrDefault(c => c.Name == arg.Substring(0, dot))?.Params.Input.SingleOrDefault(p => p.Name == arg.Substring(dot + 1, equals - dot - 1))
                    : null;
                if (input == null)
                {
                    Console.Error.WriteLine($"No such input: {arg} (write Component.Input=value)");
                    return 1;
                }
                Set(input, arg.Substring(equals + 1));
            }

            document.NewSolution();
            foreach (var component in order)
            {
                // Multi-line messages are flattened with " | " so each component header stays on
                // one line.
                Console.WriteLine($"\n== {component.Name} [{component.Message?.Replace("\n", " | ")}]");
                foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
                    foreach (var text in component.RuntimeMessages(level))
                        Console.WriteLine($"  {level}: {text.Replace("\n", "\n    ")}");
                // Paths[i] and Branches[i] are parallel lists, so each line prints one branch
                // under its path.
                foreach (var output in component.Params.Output)
                    for (int i = 0; i < output.VolatileData.Paths.Count; i++)
                        Console.WriteLine($"  {output.Name} {output.VolatileData.Paths[i]}: {string.Join("; ", output.VolatileData.Branches[i]).Replace("\n", "\n    ")}");
            }
            return 0;
        }

        /// <summary>
        /// Sets an input as a user would: moves its slider, picks its value-list item, or else types
        /// the value in its place (a comma making a list; an empty value leaves the input empty).
        /// </summary>
        private static void Set(GH_Param input, string value)
        {
            // Only the first source is checked for a slider or value list.
            var source = input.Sources.FirstOrDefault();
            // A value that does not parse as a number falls through to being typed, which cuts the
            // wire to the slider.
            if (source is GH_NumberSlider slider && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                slider.SetSliderValue(number);
                return;
            }
            // The item must match by its exact name. FindIndex gives -1 when none does, and the
            // value is then typed in place of the list.
            if (source is GH_ValueList list && list.ListItems.FindIndex(i => i.Name == value) is int item && item >= 0)
            {
                list.SelectItem(item);
                return;
            }
            input.RemoveAllSources();
            input.PersistentData = new GH_Structure<Grasshopper.Kernel.Types.IGH_Goo>();
            // Empty pieces are dropped, so "R,,C" gives two items and "," gives none. Every item
            // goes into branch {0}.
            foreach (var text in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                input.PersistentData.Add(GH_Convert.ToGoo(Typed(text.Trim())), new GH_Path(0));
        }

        /// <summary>
        /// The integer test comes first, so "3" stays an int, "2.5" becomes a double, "1e3" becomes
        /// the double 1000, and "R" stays text.
        /// </summary>
        private static object Typed(string text) =>
            int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int whole) ? whole
            : double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? (object)number
            : text;
    }
}
