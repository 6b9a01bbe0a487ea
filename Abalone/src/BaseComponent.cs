// ReSharper disable RedundantNameQualifier

namespace Abalone
{
    using System;
    using System.Drawing;
    using Grasshopper.GUI.Canvas;
    using Grasshopper.Kernel;
    using Grasshopper.Kernel.Attributes;
    using Grasshopper.Kernel.Data;
    using Grasshopper.Kernel.Types;

    /// <summary>
    /// BaseComponent is the shared parent for this plugin's components. It puts every component
    /// under the Abalone tab, with the sub-tab named by the ComponentCategory value's string form.
    /// It stores the exposure and icon to return from their overrides, writes a version message
    /// before each solve, and installs custom attributes that recolour the wire render.
    /// </summary>
    public abstract class BaseComponent : GH_Component
    {
        /// <summary>
        /// The hidden initializer is always overwritten by the constructor, so the exposure passed
        /// by each subclass is what Grasshopper sees.
        /// </summary>
        private readonly GH_Exposure exposure = GH_Exposure.hidden;
        private readonly Bitmap icon;

        public BaseComponent(string name, string nickname, string description, ComponentCategory category, GH_Exposure exposure, Bitmap icon)
          : base(name, nickname, description, "Abalone", category.ToString())
        {
            this.exposure            = exposure;
            this.icon                = icon;
            // Shows the bitmap icon on the canvas, not the nickname text.
            this.IconDisplayMode = GH_IconDisplayMode.icon;
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            var info = new AbaloneInfo();
            // Runs before every solve, so the message under the component always shows the version
            // from a fresh AbaloneInfo.
            this.Message = info.Version;
        }

        public override void CreateAttributes()
        {
            // Replaces the default attributes so that Render below is used for this component.
            this.m_attributes = new BaseComponentAttributes(this);
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return exposure;
            }
        }

        protected override Bitmap Icon
        {
            get
            {
                return icon;
            }
        }
    }

    internal class BaseComponentAttributes : GH_ComponentAttributes
    {
        internal BaseComponentAttributes(IGH_Component component) : base(component)
        {
        }

        /// <summary>
        /// GH_Skin.palette_normal_standard is a static setting shared by all components. It is
        /// swapped only while the base class renders the Wires channel, then restored, so other
        /// channels and other components keep the normal palette.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires)
            {
                var org = Grasshopper.GUI.Canvas.GH_Skin.palette_normal_standard;
                Grasshopper.GUI.Canvas.GH_Skin.palette_normal_standard = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(201, 251, 236), Color.Black, Color.Black);
                base.Render(canvas, graphics, channel);
                // Restoring right after the base call matters. Leaving the custom palette in place
                // would recolour every later render that reads this setting.
                Grasshopper.GUI.Canvas.GH_Skin.palette_normal_standard = org;
            }
            else
            {
                base.Render(canvas, graphics, channel);
            }
        }
    }
}
