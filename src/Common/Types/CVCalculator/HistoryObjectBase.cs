using System;

namespace torneTec.Common.Types.CVCalculator
{
    /// <summary>
    /// The base class of the history objects that are passed to a formula as typed parameters.
    /// </summary>
    [Serializable]
    public class HistoryObjectBase
    {
    }
}
