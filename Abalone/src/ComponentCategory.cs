/*
 * Categories for grouping components: setup, optimization and plotting.
 */
namespace Abalone
{
    public enum ComponentCategory : byte
    {
        Setup,
        Optimize,
        Plot,
    }
}
