/*
 * Base for view models built on WAF's ViewModel<T>. At construction it takes the ViewModelLocator
 * singleton and resolves IShowContentService once. The locator therefore has to be set up before
 * any view model is created.
 */
using Alnotor.RFID.KIZ.WPF.Services;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Abstract
{
    /// <summary>
    /// Базовый класс для ViewModel
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class ViewModelBase<T> : System.Waf.Applications.ViewModel<T>
        where T : System.Waf.Applications.IView
    {
        protected ViewModelBase(T view)
            : base(view)
        {
            _viewModelLocator = ViewModelLocator.Instance;
            ShowContentService = ViewModelLocator.Instance.GetInstance<IShowContentService>();
        }

        protected IShowContentService ShowContentService { get; private set; }

        private readonly ViewModelLocator _viewModelLocator;

        /// <summary>
        /// Создает один экземпляр объекта.
        /// </summary>
        /// <typeparam name="TE">Класс создаваемого объекта</typeparam>
        /// <returns></returns>
        protected TE GetInstance<TE>()
        {
            // Delegates to the locator captured in the constructor rather than reading
            // ViewModelLocator.Instance again.
            return _viewModelLocator.GetInstance<TE>();
        }         
    }
}
