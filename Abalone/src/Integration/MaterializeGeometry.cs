/*
 * Grasshopper component that turns an optimised geometry object into a plate with rectangular
 * holes and outputs it both as a Brep and as a Mesh. SolveInstance reads the geometry and two
 * optional subdivision counts, then takes the plate size and thickness from the geometry. It reads
 * the hole size and the centre coordinates from the last entry of the geometry's history. It
 * builds one box cutter for each pair of x and y centres and subtracts the cutters from the plate
 * box, once with Brep booleans and once with mesh booleans. If that step throws, the plate is
 * output without holes.
 */
using Abalone.Properties;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using SelriZa;
using System;
using System.Collections.Generic;

namespace Abalone.Integration
{
    public class MaterializeGeometry : BaseComponent
    {
        public MaterializeGeometry() : base("Materialize Geometry", "MaterializeGeometry", "Materialize Geometry and export as Mesh and Brep objects", ComponentCategory.Plot, GH_Exposure.primary, Resources.icon_mesh) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            #region INPUT

            // Generic access, so any object arrives here; SolveInstance only continues if it can
            // be read as a Geometry.
            pManager.AddGenericParameter("Geometry", "Geometry", "The geometry to optimise.", GH_ParamAccess.item);
            // The default of 10 matches the fallback value SolveInstance uses when nothing is
            // connected.
            pManager.AddIntegerParameter("Mesh U Count", "Mesh U count", "The number of mesh subdivisions along U direction.", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("Mesh V Count", "Mesh V count", "The number of mesh subdivisions along V direction."   , GH_ParamAccess.item, 10);

            // Optional Inputs/Outputs where neeeded 
            pManager[1].Optional = true;
            pManager[2].Optional = true;

            // Wire Display settings, to hide wires where needed
            pManager[0].WireDisplay = GH_ParamWireDisplay.hidden;
            pManager[1].WireDisplay = GH_ParamWireDisplay.hidden;
            pManager[2].WireDisplay = GH_ParamWireDisplay.hidden;

            #endregion
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            #region PARAM

            pManager.AddBrepParameter("Brep", "Brep", "The materialized geometry as a Brep.", GH_ParamAccess.item);
            pManager.AddMeshParameter("Mesh", "Mesh", "The materialized geometry as a Mesh.", GH_ParamAccess.item);

            // Hiding both outputs keeps the component from drawing its results in the viewport
            // preview.
            pManager.HideParameter(0);
            pManager.HideParameter(1);

            #endregion
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region INPUT

            // Without a readable Geometry there is no size or history to work from, so the solve
            // stops with an error.
            if (!DA.TryGetItem(0, out Geometry geometry))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Geometry input is not valid.");
                return;
            }

            // The count is read as a double first, then as an int, then as a string. A count that
            // is zero or negative, or text that does not parse, aborts the solve. If none of the
            // reads succeeds, the default of 10 is kept.
            int meshUCount = 10;
            if (DA.TryGetItem(1, out double tmpUCount))
            {
                if (tmpUCount <= 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The U count input is not valid (double <= 0).");
                    return;
                }
                // Truncates toward zero, so 3.9 becomes 3.
                meshUCount = (int)tmpUCount;
            }
            else if (DA.TryGetItem(1, out int tmpUCount_Int))
            {
                if (tmpUCount_Int <= 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The U count input is not valid (int <= 0).");
                    return;
                }
                meshUCount = tmpUCount_Int;
            }
            else if (DA.TryGetItem(1, out string tmpUCount_Str))
            {
                if (!int.TryParse(tmpUCount_Str, out int meshUCountTest) || meshUCountTest <= 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The U count input is not valid (string parse failed or <= 0).");
                    return;
                }
                meshUCount = meshUCountTest;
            }

            // Same three-way read and validation as the U count, applied to input 2.
            int meshVCount = 10;
            if (DA.TryGetItem(2, out double tmpVCount))
            {
                if (tmpVCount <= 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The V count input is not valid (double <= 0).");
                    return;
                }
                meshVCount = (int)tmpVCount;
            }
            else if (DA.TryGetItem(2, out int tmpVCount_Int))
            {
                if (tmpVCount_Int <= 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The V count input is not valid (int <= 0).");
                    return;
                }
                meshVCount = tmpVCount_Int;
            }
            else if (DA.TryGetItem(2, out string tmpVCount_Str))
            {
                if (!int.TryParse(tmpVCount_Str, out int meshVCountTest) || meshVCountTest <= 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The V count input is not valid (string parse failed or <= 0).");
                    return;
                }
                meshVCount = meshVCountTest;
            }

            #endregion

            #region Size

            // x and y set the plate extent from the origin and t sets its thickness. All three are
            // also reused in the no-hole fallback.
            var sizeU = geometry.x;
            var sizeV = geometry.y;
            var thick = geometry.t;

            #endregion

            #region BrepMesh

            try
            {
                // Only the final history step supplies hole data. An empty history makes this
                // index throw, which sends control to the catch block.
                var lastStep = geometry.history[geometry.history.Count - 1];
                #region Data
                double holeLength = lastStep.HoleLength;
                double holeHeight = lastStep.HoleHeight;
                var xCentres = lastStep.XCentres;
                var yCentres = lastStep.YCentres;
                #endregion

                var boxes = new List<Box>();
                var breps = new List<Brep>();
                var meshes = new List<Mesh>();

                // The nested loops make a full grid: 3 x centres and 2 y centres give 6 holes.
                foreach (double xCentre in xCentres)
                {
                    foreach (double yCentre in yCentres)
                    {
                        #region Solids

                        // Each cutter is centred on its grid point. With holeLength 4 and xCentre
                        // 10 it spans 8 to 12 in X. In Z it spans from -thick to thick, so it
                        // passes fully through the plate, which spans 0 to thick.
                        var box = new Box(new Plane(new Point3d(xCentre, yCentre, 0), Vector3d.ZAxis),
                            new Interval(-(holeLength / 2), (holeLength / 2)),
                            new Interval(-(holeHeight / 2), (holeHeight / 2)),
                            new Interval(-(thick), (thick)));

                        boxes.Add(box);
                        breps.Add(Brep.CreateFromBox(box));
                        // Each cutter face is subdivided by the U and V counts, with a single
                        // division through the depth.
                        meshes.Add(Mesh.CreateFromBox(box, meshUCount, meshVCount, 1));

                        #endregion
                    }
                }

                // Outer box solids

                Box outerBox = new Box(Plane.WorldXY,
                    new Interval(0, sizeU),
                    new Interval(0, sizeV),
                    new Interval(0, thick));
                Brep outerBrep = Brep.CreateFromBox(outerBox);

                // Subtracts every hole Brep from the plate at the document's absolute tolerance.
                // Only the first resulting Brep is output.
                var boolResult = Brep.CreateBooleanDifference(new List<Brep> { outerBrep }, breps, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, true);

                // If either boolean returns no result, the [0] index throws. The catch block then
                // overwrites both outputs with the plain plate.
                DA.SetData(0, boolResult[0]);
                DA.SetData(1, Mesh.CreateBooleanDifference(new List<Mesh> { Mesh.CreateFromBox(outerBox, meshUCount, meshVCount, 1) }, meshes, new MeshBooleanOptions
                {
                    Tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance,
                }, out _)[0]);
            }
            catch
            {
                // No holes.
                Box noHoleBox = new Box(Plane.WorldXY,
                    new Interval(0, sizeU),
                    new Interval(0, sizeV),
                    new Interval(0, thick));
                // The plain plate has the same extent as the outer box, so the outputs keep their
                // shape when holes cannot be cut.
                Brep noHoleBrep = Brep.CreateFromBox(noHoleBox);

                DA.SetData(0, noHoleBrep);
                DA.SetData(1, Mesh.CreateFromBox(noHoleBox, meshUCount, meshVCount, 1));
            }

            #endregion
        }

        /// <summary>
        /// Grasshopper uses this fixed id to identify the component in saved definitions, so it
        /// must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("92CDB15A-0A95-436E-9E3A-EC4A8DBC2CA0");
    }
}
