namespace torneTec.Common.Types.CVCalculator
{
    /// <summary>
    /// The signature of the static Eval method of a generated calculator class.
    /// </summary>
    /// <param name="parameters">The parameters passed to the formula.</param>
    /// <returns>The value of the formula.</returns>
    public delegate object EvalDelegate(object[] parameters);
}
