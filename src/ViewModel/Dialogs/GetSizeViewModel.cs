/*
 * Shows a modal size picker for a given dress template and colour and returns the chosen size, or
 * null. ShowDialog stores the template and colour, clears the previous choice and calls Init. Init
 * wraps the database sizes in SizeDataModel objects that carry the edit, delete and select
 * commands and a flag from HasModelStateHelper. The three ICollectionView properties each build a
 * new filtered view over that one wrapped collection, splitting sizes by SizeGroup. Selecting a
 * size stores it and closes the view, and ShowDialog then returns it.
 */
namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{

    #region

    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.WPF.DataModels;
    using Alnotor.RFID.KIZ.WPF.Helpers;
    using Alnotor.RFID.KIZ.WPF.Services;
    using Alnotor.RFID.KIZ.WPF.View.Abstract;
    using GalaSoft.MvvmLight.Command;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Waf.Applications;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using Size = Alnotor.RFID.KIZ.DB.Size;

    #endregion

    /// <summary>
    /// ModelView диалога выбора размера
    /// </summary>
    public class GetSizeViewModel : ViewModel<IGetSize>
    {
        #region Fields

        /// <summary>
        /// Set by ShowDialog before Init, because the wrapper factory reads _template and _color to
        /// compute each SizeDataModel's HasModelWithGTIN flag.
        /// </summary>
        private DressModelTemplate _template;

        private Color _color;
        /// <summary>
        /// The dialog's result: cleared by ShowDialog, set by SelectSize or the Size setter, and
        /// returned once the modal view closes.
        /// </summary>
        private Size _size;
        private readonly IDatabase _databaseService;

        /// <summary>
        /// Holds what databaseService.Sizes returned in the constructor. Delete and add go through
        /// this collection and are then persisted with SaveChanges on the same service.
        /// </summary>
        private ICollection<Size> _sizes;

        /// <summary>
        /// Null until Init runs. All three filtered views read from it, so they can only be built
        /// after ShowDialog has called Init.
        /// </summary>
        private SynchronizingCollection<SizeDataModel, Size> _wrappedSizes;

        private readonly ICommand _selectSizeCommand;
        private readonly ICommand _editSizeCommand;
        private readonly ICommand _deleteSizeCommand;
        private ICommand _addCustomSizeCommand;

        #endregion

        #region Constructors

        /// <summary>
        /// Создать экземпляр ModelView
        /// </summary>
        /// <param name="view">Вид диалога</param>
        /// <param name="databaseService">Сервис БД</param>
        public GetSizeViewModel(IGetSize view, IDatabase databaseService)
            : base(view)
        {
            _databaseService = databaseService;

            //команды
            _selectSizeCommand = new RelayCommand<Size>(SelectSize);
            // Each command receives the Size as its parameter. Init hands all three to every
            // SizeDataModel.
            _editSizeCommand = new RelayCommand<Size>(EditSize);
            _deleteSizeCommand = new RelayCommand<Size>(DeleteSize);

            _sizes = databaseService.Sizes;
        }

        private void Init()
        {
            // Rebuilt on every ShowDialog so the HasModelWithGTIN flag matches the current
            // template and colour. The lambda is the factory that creates one SizeDataModel per
            // Size.
            _wrappedSizes = new SynchronizingCollection<SizeDataModel, Size>(
                _sizes,
                s => new SizeDataModel(s, _editSizeCommand, _deleteSizeCommand, _selectSizeCommand, HasModelStateHelper.HasModelWithGTIN(_template, s, _color)));
        }

        #endregion

        #region Methods

        private void DeleteSize(Size size)
        {
            // Rejects a null size, or one not held in the collection, before anything is asked or
            // changed.
            if (size == null || !_sizes.Contains(size))
            {
                throw new ArgumentNullException(nameof(size));
            }

            // Removal and save are deferred into the callback handed to QuestionHelper.DoDelete
            // together with the size name and the view. Nothing changes here unless that callback
            // runs.
            QuestionHelper.DoDelete(size.Name, ViewCore, () =>
            {
                _sizes.Remove(size);
                _databaseService.SaveChanges();
            });
        }

        private void EditSize(Size size)
        {
            // Edit works on the size object itself, and the changes are saved to the database only
            // when Edit returns true.
            if (ViewModelLocator.Instance.AddNewEntity.Edit(size, "Редактирование размера", x => x.Name, ViewCore, 70))
            {
                _databaseService.SaveChanges();
            }
        }

        private void SelectSize(Size size)
        {
            // The size must be stored before Close, because ShowDialog returns _size as soon as
            // the modal view closes.
            _size = size;
            ViewCore.Close();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Размер
        /// </summary>
        public Size Size
        {
            get { return _size; }
            set
            {
                // Skips notification when the same reference is assigned again.
                if (_size == value)
                {
                    return;
                }

                SetProperty(ref _size, value, () => Size);
                RaisePropertyChanged("Size");
            }
        }

        /// <summary>
        /// Реализуемые пользователем размеры
        /// </summary>
        public ICollectionView EUSizes
        {
            get
            {
                // Keeps User-group sizes. When the Gs1Template_f08_0201_OnlyReferences setting is
                // on, it keeps only those also flagged IsGs1Template_f08_0201. A new view is built
                // on each read, so the setting is checked at read time.
                Predicate<object> filter = p => ((SizeDataModel)p).Item.Group == SizeGroup.User;
                if (KIZSettings.Instance.Gs1Template_f08_0201_OnlyReferences)
                    filter = p => ((SizeDataModel)p).Item.Group == SizeGroup.User && ((SizeDataModel)p).Item.IsGs1Template_f08_0201;
                
                var collectionView = new ListCollectionView(_wrappedSizes) { Filter = filter };
                return collectionView;
            }
        }

        /// <summary>
        /// Определённые уполномоченным органом размеры
        /// </summary>
        public ICollectionView USSizes
        {
            get
            {
                // Each read creates a fresh view over the shared wrapped collection that keeps
                // only SizeGroup.Default items.
                var collectionView = new ListCollectionView(_wrappedSizes) { Filter = p => ((SizeDataModel)p).Item.Group == SizeGroup.Default };
                return collectionView;
            }
        }

        /// <summary>
        /// Прочие размеры
        /// </summary>
        public ICollectionView UserSizes
        {
            get
            {
               // Keeps items whose group is SizeGroup.Other, again as a new view on each read.
               var collectionView = new ListCollectionView(_wrappedSizes) {Filter = p => ((SizeDataModel)p).Item.Group == SizeGroup.Other};
                return collectionView;
            }
        }

        public Visibility UserSizesVisible
        {
            get
            {
                // Becomes Hidden, not Collapsed, when the references-only setting is on. That is
                // the same setting that narrows EUSizes.
                var visible = Visibility.Visible;
                if(KIZSettings.Instance.Gs1Template_f08_0201_OnlyReferences)
                    visible = Visibility.Hidden;

                return visible;
            }
        }

        /// <summary>
        /// Создать пользовательский размер
        /// </summary>
        public ICommand AddCustomSizeCommand
        {
            get
            {
                // The command is created on first access and then cached. A null result from
                // CreateNew leaves the collection and database untouched. Otherwise the new size
                // is added and saved.
                return _addCustomSizeCommand ?? (_addCustomSizeCommand = new RelayCommand(() =>
                {
                    var newSize  = ViewModelLocator.Instance.AddNewEntity.CreateNew<Size>("Новый размер", x => x.Name,
                        ViewCore, 70);
                    if (newSize != null)
                    {
                        _sizes.Add(newSize);
                        _databaseService.SaveChanges();
                    }
                }));
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Показать диалог
        /// </summary>
        /// <param name="template">Шаблон к которому необходимо подобрать размер</param>
        /// <param name="color">Цвет к которому необходимо подобрать размер</param>
        /// <param name="owner">Владелец окна</param>
        /// <returns>Размер</returns>
        public Size ShowDialog(DressModelTemplate template, Color color, object owner)
        {
            // The order of these steps matters. Template and colour must be set and the old choice
            // cleared before Init builds the wrappers. _size is read only after the blocking
            // ShowDialog returns, so closing the view without a selection yields null.
            _template = template;
            _color = color;
            _size = null;
            Init();
            ViewCore.ShowDialog(owner);
            return _size;
        }
        #endregion
    }
}
