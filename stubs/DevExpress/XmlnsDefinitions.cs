/*
 * Stand-in for the DevExpress XAML namespaces: maps the grid and editors xmlns the XAML of src/
 * uses onto this assembly's namespaces. The files also import DevExpress.Xpf.Core,
 * DevExpress.Xpf.Printing and DevExpress.Xpf.Bars without using any type of them; a using
 * directive needs its namespace to hold a type, so each holds one empty marker class and nothing
 * else.
 */
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]

namespace DevExpress.Xpf.Core
{
    /// <summary>
    /// Only makes the namespace exist.
    /// </summary>
    public static class CoreNamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Printing
{
    /// <summary>
    /// Only makes the namespace exist.
    /// </summary>
    public static class PrintingNamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Bars
{
    /// <summary>
    /// Only makes the namespace exist.
    /// </summary>
    public static class BarsNamespaceMarker
    {
    }
}
