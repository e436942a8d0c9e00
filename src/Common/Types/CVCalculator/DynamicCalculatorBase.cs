using System;

namespace torneTec.Common.Types.CVCalculator
{
    /// <summary>
    /// The base class of every calculator class that <see cref="Calculator"/> generates.
    /// </summary>
    [Serializable]
    public class DynamicCalculatorBase
    {
    }
}
