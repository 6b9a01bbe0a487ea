// Stand-in for the rest of Grasshopper that the plug-in and the example call: data trees, attributes,
// sliders and value lists, and the canvas skin. No canvas exists here, so nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper
{
    public class DataTree<T> : GH_Structure<T> { }
}

namespace Grasshopper.Kernel.Data
{
    public class GH_Path
    {
        private readonly int[] indices;

        public GH_Path(params int[] indices) => this.indices = indices;

        public GH_Path Increment(int index)
        {
            var next = (int[])indices.Clone();
            next[index]++;
            return new GH_Path(next);
        }

        public override bool Equals(object obj) => obj is GH_Path other && indices.SequenceEqual(other.indices);

        public override int GetHashCode() => ToString().GetHashCode();

        public override string ToString() => "{" + string.Join(";", indices) + "}";
    }

    /// <summary>Data as branches, each under its path.</summary>
    public class GH_Structure<T>
    {
        public List<GH_Path> Paths { get; } = new List<GH_Path>();
        public List<List<T>> Branches { get; } = new List<List<T>>();

        public List<T> get_DataList(int index) => Branches[index];

        public List<T> EnsurePath(GH_Path path)
        {
            int index = Paths.IndexOf(path);
            if (index >= 0)
                return Branches[index];
            Paths.Add(path);
            Branches.Add(new List<T>());
            return Branches[Branches.Count - 1];
        }

        public void Add(T item, GH_Path path) => EnsurePath(path).Add(item);

        public IEnumerable<T> AllData() => Branches.SelectMany(b => b);
    }
}

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>Where an object stands on the canvas.</summary>
    public class GH_Attributes
    {
        public PointF Pivot { get; set; }

        /// <summary>No layout is cached here, so there is nothing to expire.</summary>
        public void ExpireLayout() { }

        public virtual void PerformLayout() { }
    }

    public class GH_ComponentAttributes : GH_Attributes
    {
        private readonly IGH_Component owner;

        public GH_ComponentAttributes(IGH_Component component) => owner = component;

        /// <summary>The input grips stand down the left edge of the component, 20 units apart.</summary>
        public override void PerformLayout()
        {
            for (int i = 0; i < owner.Params.Input.Count; i++)
                owner.Params.Input[i].Attributes.Pivot = new PointF(Pivot.X - 50, Pivot.Y + 20 * i);
        }

        /// <summary>No canvas exists here: nothing is drawn.</summary>
        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }
    }
}

namespace Grasshopper.Kernel.Special
{
    public class GH_SliderValues
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; } = 1;
        public int DecimalPlaces { get; set; } = 2;
        public double Value { get; internal set; }
    }

    public class GH_NumberSlider : GH_Param
    {
        public GH_NumberSlider() : base("Number Slider", "Slider", "Numeric slider for single values", GH_ParamAccess.item) { }

        public GH_SliderValues Slider { get; } = new GH_SliderValues();

        public override GH_Structure<IGH_Goo> VolatileData => Single(Slider.Value);

        /// <summary>Moves the slider to the value, kept within its range and decimals.</summary>
        public void SetSliderValue(double value) =>
            Slider.Value = Math.Round(Math.Min(Math.Max(value, Slider.Minimum), Slider.Maximum), Slider.DecimalPlaces);
    }

    public class GH_ValueListItem
    {
        public GH_ValueListItem(string name, string expression)
        {
            Name = name;
            Expression = expression;
        }

        public string Name { get; }
        public string Expression { get; }
    }

    public class GH_ValueList : GH_Param
    {
        private int selected;

        public GH_ValueList() : base("Value List", "List", "Provides a list of preset values to choose from", GH_ParamAccess.item) { }

        public List<GH_ValueListItem> ListItems { get; } = new List<GH_ValueListItem>();

        /// <summary>The selected item's expression, read as a number where it is one.</summary>
        public override GH_Structure<IGH_Goo> VolatileData
        {
            get
            {
                if (ListItems.Count == 0)
                    return new GH_Structure<IGH_Goo>();
                string expression = ListItems[selected].Expression;
                return double.TryParse(expression, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? Single(number) : Single(expression);
            }
        }

        public void SelectItem(int index) => selected = index;
    }
}

namespace Grasshopper.GUI.Canvas
{
    public enum GH_CanvasChannel { Wires, Objects }

    public class GH_Canvas { }

    public class GH_PaletteStyle
    {
        public GH_PaletteStyle(Color fill, Color edge, Color text)
        {
            Fill = fill;
            Edge = edge;
            Text = text;
        }

        public Color Fill { get; }
        public Color Edge { get; }
        public Color Text { get; }
    }

    public static class GH_Skin
    {
        public static GH_PaletteStyle palette_normal_standard = new GH_PaletteStyle(Color.FromArgb(200, 200, 200), Color.Black, Color.Black);
    }
}

namespace GH_IO.Serialization
{
    /// <summary>Saving definitions is not played here; this only holds the namespace the plug-in names.</summary>
    public interface GH_ISerializable { }
}
