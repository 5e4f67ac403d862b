/*
 * Stand-in for WAF's System.Waf.Applications.ViewModel and ViewModel<TView>. The constructor keeps
 * the view and sets its DataContext to the view model at once (WAF may defer that through the
 * dispatcher; here no WPF type is touched, so a view model with a test view runs under Mono).
 */
namespace System.Waf.Applications
{
    /// <summary>
    /// A view model bound to one view.
    /// </summary>
    public abstract class ViewModel : DataModel
    {
        private readonly IView view;

        protected ViewModel(IView view)
        {
            this.view = view;
            view.DataContext = this;
        }

        /// <summary>
        /// The view this view model was created with.
        /// </summary>
        public object View
        {
            get { return view; }
        }
    }

    /// <summary>
    /// A view model that reaches its view through the view's own interface.
    /// </summary>
    public abstract class ViewModel<TView> : ViewModel where TView : IView
    {
        private readonly TView view;

        protected ViewModel(TView view)
            : base(view)
        {
            this.view = view;
        }

        /// <summary>
        /// The view, typed as its interface.
        /// </summary>
        protected TView ViewCore
        {
            get { return view; }
        }
    }
}
