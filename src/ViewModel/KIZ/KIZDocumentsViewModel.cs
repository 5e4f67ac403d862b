using System;
using System.Linq;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows;
using System.Windows.Input;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using GalaSoft.MvvmLight.Command;
using Ninject;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.KIZ
{
    /// <summary>
    /// Описывает взаимодействие с контролом «Документы КиЗ»
    /// </summary>
    public class KIZDocumentsViewModel : ViewModelBase<IKIZDocumentsView>, IPrintableViewModel
    {
        /// <summary>
        /// Элемент левого меню, открытый в последний раз
        /// </summary>
        private IFavoriteViewItem _previousItem;

        /// <summary>
        /// Команда закрытия экрана
        /// </summary>
        private ICommand _closeCommand;

        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                if (_closeCommand == value) return;
                _closeCommand = value;
                RaisePropertyChanged(@"CloseCommand");
            }
        }

        public KIZDocumentsViewModel(IKIZDocumentsView view) : base(view)
        {
            CloseCommand = new RelayCommand<RoutedEventArgs>(OnClose);
            // This instance is replaced at once inside InitMenu, which creates and wires a new
            // menu.
            MenuFavoriteItem = ViewModelLocator.Instance.GetInstance<LeftMenuFavoriteViewModel>();
            MenuFavoriteItem.SelectCommand = new RelayCommand<IFavoriteViewItem>(Select);
            // Меню и элементы меню
            InitMenu();
        }

        void InitMenu()
        {
            MenuFavoriteItem = ViewModelLocator.Instance.GetInstance<LeftMenuFavoriteViewModel>();
            MenuFavoriteItem.SelectCommand = new RelayCommand<IFavoriteViewItem>(Select);

            //========== главное меню ===========

            // Список «Маркированные»
            var itm1 =
                new FavoriteViewItemModel<MarkingRejectViewModel>("Маркированные", "m1", o => o.Parent = this, true);
            MenuFavoriteItem.MainItems.Add(itm1);

            // Список «Не маркированные»
            var itm2 =
                new FavoriteViewItemModel<UnMarkingRejectViewModel>("Не маркированные", "m2", o => o.Parent = this, true);
            MenuFavoriteItem.MainItems.Add(itm2);

            //Выбор первого пункта меню:
            Select(MenuFavoriteItem.MainItems.First());
        }

        /// <summary>
        /// Левое меню
        /// </summary>
        public LeftMenuFavoriteViewModel MenuFavoriteItem { get { return _menuFavoriteItem; } set { if (_menuFavoriteItem == value) return; _menuFavoriteItem = value; RaisePropertyChanged(@"MenuFavoriteItem"); } }
        private LeftMenuFavoriteViewModel _menuFavoriteItem;

        /// <summary>
        /// Текущий выбранный пункт в списке меню.
        /// </summary>
        public IFavoriteViewItem ActiveItem { get { return _activeItem; } set { if (_activeItem == value) return; _activeItem = value; RaisePropertyChanged(@"ActiveItem"); } }
        private IFavoriteViewItem _activeItem;

        /// <summary>
        /// Предыдущий выбранный пункт в списке меню. Хранит предыдущие открытый экран, что бы вернуться к нему если
        /// текущий экран не заполнен корректно
        /// </summary>
        public IFavoriteViewItem PreviousItem
        {
            get { return _previousItem; }
            set
            {
                if (_previousItem == value) return;
                // Only main menu items are kept as the previous screen, so going back never lands
                // on a document frame that may have been closed.
                if (MenuFavoriteItem != null && MenuFavoriteItem.MainItems.Contains(value))
                {
                    _previousItem = value;
                    RaisePropertyChanged("PreviousItem");
                }
            }
        }

        /// <summary>
        /// Выделяет на странице данные из списка меню
        /// </summary>
        public void Select(IFavoriteViewItem obj)
        {
            // Leaving the current screen first validates it, and the data is saved if it is valid.
            var result = CheckData();

            if (result)
            {
                MenuFavoriteItem.Select(obj);
                PreviousItem = ActiveItem;
                ActiveItem = obj;
            }
            else
            {
                ViewModelLocator.Instance.Get<IMessageService>().ShowWarning(@"Не заполнены обязательные поля!");

                //Это сделано для того, что бы переоткрыть закрытое ранее окно документа
                if (MenuFavoriteItem.RecentItems.FirstOrDefault(x => x.Id == ActiveItem.Id) != null ||
                    MenuFavoriteItem.FavoriteItems.FirstOrDefault(x => x.Id == ActiveItem.Id) != null)
                {
                    MenuFavoriteItem.Select(ActiveItem);
                    return;
                }

                MenuFavoriteItem.Select(PreviousItem);
            }
        }

        /// <summary>
        /// Выполняет проверку на корректность введённых данных.
        /// </summary>
        public bool CheckData()
        {
            // When no screen is open, there is nothing to validate.
            if (ActiveItem == null) return true;

            if (ActiveItem.IsValid())
            {
                // Assigning the same value does nothing, because the setter returns early on
                // equality.
                ActiveItem = ActiveItem;
                //Это сделано для того, что бы переоткрыть закрытое ранее окно (в результате валидации документ нашёл и сохранился)
                MenuFavoriteItem.Select(MenuFavoriteItem
                                            .MainItems.First());
                return true;
            }

            return false;
        }

        #region Обработчик событий

        /// <summary>
        ///  При некорректных данных предупреждает и снова показывает экран.
        /// </summary>
        void OnClose(RoutedEventArgs obj)
        {
            // Closing is not cancelled; when the data is invalid, the screen is shown again as the
            // main content.
            if (!CheckData())
            {
                ViewModelLocator.Instance.Get<IMessageService>().ShowWarning(@"Не заполнены обязательные поля!");
                ViewModelLocator.Instance.Get<IShowContentService>().ShowAsMain(View, "Движения");
            }
        }
        #endregion

        /// <summary>
        /// Вызывает печать документа
        /// </summary>
        public void Print()
        {
            // A view model that can print takes priority; otherwise its view is used if it can
            // print.
            if (ActiveItem != null && ActiveItem.Instance != null && ActiveItem.Instance is IPrintableViewModel)
            {
                (
                    (IPrintableViewModel)ActiveItem.Instance
                ).Print();
            }
            else if (ActiveItem != null && ActiveItem.Instance != null
                     && ActiveItem.Instance.View is IPrintableView)
            {
                (
                    (IPrintableView)ActiveItem.Instance.View
                ).Print();
            }
        }

    }
}
