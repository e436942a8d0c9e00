// Stand-in for the provider interfaces and enums of the Windows UIAutomationProvider assembly,
// which Mono lacks: only the types and members that the library's providers use.
using System.Windows;

namespace System.Windows.Automation.Provider
{
    /// <summary>The kind of provider an element provider is.</summary>
    [Flags]
    public enum ProviderOptions
    {
        /// <summary>The provider is a client-side (proxy) provider.</summary>
        ClientSideProvider = 1,

        /// <summary>The provider is a server-side provider.</summary>
        ServerSideProvider = 2,
    }

    /// <summary>The directions of navigation within the UI Automation tree.</summary>
    public enum NavigateDirection
    {
        /// <summary>The parent element.</summary>
        Parent = 0,

        /// <summary>The next sibling element.</summary>
        NextSibling = 1,

        /// <summary>The previous sibling element.</summary>
        PreviousSibling = 2,

        /// <summary>The first child element.</summary>
        FirstChild = 3,

        /// <summary>The last child element.</summary>
        LastChild = 4,
    }

    /// <summary>Methods and properties exposed by a simple UI Automation element provider.</summary>
    public interface IRawElementProviderSimple
    {
        /// <summary>Gets the kind of this provider.</summary>
        ProviderOptions ProviderOptions { get; }

        /// <summary>Gets the provider of the given control pattern, or null.</summary>
        object GetPatternProvider(int patternId);

        /// <summary>Gets the value of the given property, or null.</summary>
        object GetPropertyValue(int propertyId);

        /// <summary>Gets the provider of the host window, or null.</summary>
        IRawElementProviderSimple HostRawElementProvider { get; }
    }

    /// <summary>Methods and properties of an element that is part of a fragment.</summary>
    public interface IRawElementProviderFragment : IRawElementProviderSimple
    {
        /// <summary>Gets the element in the given direction, or null.</summary>
        IRawElementProviderFragment Navigate(NavigateDirection direction);

        /// <summary>Gets the runtime id of the element.</summary>
        int[] GetRuntimeId();

        /// <summary>Gets the bounds of the element in screen coordinates.</summary>
        Rect BoundingRectangle { get; }

        /// <summary>Gets the fragment roots embedded in this element.</summary>
        IRawElementProviderSimple[] GetEmbeddedFragmentRoots();

        /// <summary>Gives the element the keyboard focus.</summary>
        void SetFocus();

        /// <summary>Gets the root of the fragment.</summary>
        IRawElementProviderFragmentRoot FragmentRoot { get; }
    }

    /// <summary>Methods of the root element of a fragment.</summary>
    public interface IRawElementProviderFragmentRoot : IRawElementProviderFragment
    {
        /// <summary>Gets the element at the given screen point.</summary>
        IRawElementProviderFragment ElementProviderFromPoint(double x, double y);

        /// <summary>Gets the element that has the keyboard focus.</summary>
        IRawElementProviderFragment GetFocus();
    }

    /// <summary>The Selection control pattern.</summary>
    public interface ISelectionProvider
    {
        /// <summary>Gets the selected elements.</summary>
        IRawElementProviderSimple[] GetSelection();

        /// <summary>Gets whether more than one element may be selected.</summary>
        bool CanSelectMultiple { get; }

        /// <summary>Gets whether at least one element must be selected.</summary>
        bool IsSelectionRequired { get; }
    }

    /// <summary>The SelectionItem control pattern.</summary>
    public interface ISelectionItemProvider
    {
        /// <summary>Selects this element alone.</summary>
        void Select();

        /// <summary>Adds this element to the selection.</summary>
        void AddToSelection();

        /// <summary>Removes this element from the selection.</summary>
        void RemoveFromSelection();

        /// <summary>Gets whether this element is selected.</summary>
        bool IsSelected { get; }

        /// <summary>Gets the provider of the container of the selection.</summary>
        IRawElementProviderSimple SelectionContainer { get; }
    }
}
