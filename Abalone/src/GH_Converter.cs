// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable UnusedMember.Global
namespace Abalone
{
    using System.Collections.Generic;
    using Grasshopper;
    using Grasshopper.Kernel;
    using Grasshopper.Kernel.Data;
    using Grasshopper.Kernel.Types;

    public static class GH_Converter
    {
        /// <summary>
        /// Try get <code>item</code> from index <code>paramID</code>.
        /// </summary>
        public static bool TryGetItem<T>(this IGH_DataAccess DA, int paramID, out T item)
        {
            // Returns false when the input has no data, the value cannot be cast to T or the cast
            // itself throws; item is then left at default.
            object x = null;
            item = default;
            if (!DA.GetData(paramID, ref x))
                return false;
            try
            {
                if (GH_Convert.ToGoo(x).CastTo<T>(out T val))
                    item = val;
                else
                    return false;
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Try get <code>List</code> from index <code>paramID</code>.
        /// </summary>
        public static bool TryGetList<T>(this IGH_DataAccess DA, int paramID, out List<T> list)
        {
            // The list is always non-null, even when false is returned.
            list = new List<T>();
            if (!DA.GetDataList(paramID, list))
                return false;
            return true;
        }

        /// <summary>
        /// Try get <code>DataTree</code> from index <code>paramID</code>.
        /// </summary>
        public static bool TryGetTree<T>(this IGH_DataAccess DA, int paramID, out DataTree<T> tree)
        {
            tree = new DataTree<T>();
            GH_Structure<IGH_Goo> gooTree;
            if (!DA.GetDataTree(paramID, out gooTree))
                return false;
            try
            {
                // Every branch is copied to paths {0}, {1}, {2} and so on in order, so the input's
                // original path names are dropped. One uncastable item, or a cast that throws, makes
                // the whole call return false, leaving the items already added in the tree.
                var path = new GH_Path(0);
                // Turn data from a Grasshopper tree to a DataTree<T>
                for (int i = 0; i < gooTree.Branches.Count; i++)
                {
                    for (int j = 0; j < gooTree.Branches[i].Count; j++)
                    {
                        if (!GH_Convert.ToGoo(gooTree.get_DataList(i)[j]).CastTo<T>(out T val))
                            return false;
                        tree.Add(val, path);
                    }

                    path = path.Increment(0);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
