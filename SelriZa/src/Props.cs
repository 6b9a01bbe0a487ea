using Microsoft.ML.OnnxRuntime;

namespace SelriZa
{
    /// <summary>
    /// Default is the last member of each enum here, so it is not the zero value and an
    /// uninitialised field holds S or Linear instead.
    /// </summary>
    public enum ShapeRuleName {S, G, R, C, Default}
    public enum CoolingSchedule{ Linear, Exponential, Logarithmic, Reciprocal, Quadratic, Default}

    public enum EfficiencyMode
    {
        /// <summary>
        /// Here Default is the first member, so it is the zero value, unlike in the other enums.
        /// </summary>
        Default,
        EfficiencyA,
        EfficiencyB
    }

    //Since we are taking buckle shape into account, we only consider buckle sizes that affect the stress distribution on the
    //door, and isn't included in the non-accessible area. 
    enum ModeBuckle
    {
        WPB,
        LPB,
        USB,
        ESB,
        INT,
        LPB_A,
        LPB_B,
        LPB_C,
        LPB_USB,
        Default
    }
}
