/*
 * Stand-in for WAF's System.Waf.Applications.IView: what a view model needs of its view. WPF
 * views implement it through FrameworkElement.DataContext; tests implement it with a plain class.
 */
namespace System.Waf.Applications
{
    /// <summary>
    /// A view whose DataContext its view model sets to itself.
    /// </summary>
    public interface IView
    {
        object DataContext { get; set; }
    }
}
