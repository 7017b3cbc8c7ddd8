/*
 * Holds three string properties, all virtual so that a proxy subclass can override them.
 */
namespace RalleLor.Profiler.FTPOS.Helper
{
    public class ProfilerList
    {
        public virtual string TollLaneID { get; set; }
        public virtual string Description { get; set; }
        public virtual string DefaultValue1 { get; set; }
    }
}
