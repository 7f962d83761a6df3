/*
 * Acts as a gate for a data tree. The input tree is passed through unchanged when Release is true.
 * Otherwise the output is an empty tree, so downstream components receive no data until release.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace CalleVik.Tools
{
    public class Shunt : GH_Component
    {
        #region public methods
        public Shunt()
          : base("Shunt Component",
                "Shunt Component",
                "See above...",
                Utils.CATEGORY,
                Utils.SUBCATEGORY)
        {
        }
        #endregion
        #region GHA Methods
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Generic Data", "D",
                "Type Should be list object",
                GH_ParamAccess.tree);

            pManager.AddBooleanParameter("Release", "R",
                "Release the Data",
                GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Generic Data", "D",
                "Generic Data",
                GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> data;
            bool release = false;

            // Without an input tree the component returns before setting any output.
            if (!DA.GetDataTree<IGH_Goo>(0, out data)) return;

            // If Release is not read, release stays false and the data is held back.
            DA.GetData(1, ref release);

            if (release == true)
            {
                DA.SetDataTree(0, data);
            }
            else
            {
                // An empty structure is set rather than nothing, so the output is explicitly
                // cleared while the gate is held.
                DA.SetDataTree(0, new GH_Structure<IGH_Goo>());
            }
        }
        #endregion
        #region [(Icon and Guid)]
        protected override Bitmap Icon => Resources.Shunt;
        public override Guid ComponentGuid
        {
            get { return new Guid("5314FEB5-40E3-42CD-9AD4-2A8551F86646"); }
        }
        #endregion
    }
}
