namespace torneTec.Common.Menus
{
    /// <summary>
    /// An entry of a context menu that a view offers for its items.
    /// </summary>
    public interface IMenuItem
    {
    }
}
