/*
 * Stand-in for WAF's System.Waf.Applications.ViewModel and ViewModel<TView>. The constructor keeps
 * the view and sets its DataContext to the view model. On a thread with a synchronization context
 * (the UI thread) that is posted, so the derived constructor finishes before bindings start; with
 * none (tests under Mono) it is set at once. No WPF type is touched.
 */
using System.Threading;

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
            var context = SynchronizationContext.Current;
            if (context != null)
                context.Post(_ => view.DataContext = this, null);
            else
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
