/*
 * Shows a modal dialog in which the user edits one or more DressModelDataModel rows built from a
 * template, and returns those rows, or null when the dialog result is false. ShowDialog creates
 * the first row. When a source model is given, it looks up that model's size and colour in the
 * database by name, copies its painted flag and locks those parameters. Rows added later reuse the
 * same values. OK refuses to confirm while any row reports NotIdentical, and IsValid combines a
 * stored validation flag with the user's acknowledgement.
 */
namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{

    #region

    using GalaSoft.MvvmLight.Command;
    using Ninject;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using Alnotor.RFID.KIZ.WPF.DataModels;
    using Alnotor.RFID.KIZ.WPF.Services;
    using Alnotor.RFID.KIZ.WPF.View.Abstract;
    using Alnotor.Core.Tests;
    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

    #endregion

    /// <summary>
    /// ModelView диалога выбора размера (подбор размера, дош. свойств, определение состояния упаковки)
    /// </summary>
    public class GetSpecificModelFromTemplateViewModel : DialogViewModel<IGetSpecificModelFromTemplate>
    {
        #region Values

        /// <summary>
        /// Сервис данных
        /// </summary>
        readonly IDatabase _database;

        /// <summary>
        /// Шаблон создания моделей
        /// </summary>
        DressModelTemplate _template;

        /// <summary>
        /// Размер
        /// </summary>
        Size _size;
        
        /// <summary>
        /// Цвет
        /// </summary>
        Color _color;
        
        /// <summary>
        /// Упаковка
        /// </summary>
        bool _painted;
        
        /// <summary>
        /// Удалить строку
        /// </summary>
        readonly ICommand _removeRowCommand;

        #endregion

        #region Constructors

        /// <summary>
        /// Создать экземпляр ModelView
        /// </summary>
        /// <param name="view">Вид диалога</param>
        /// <param name="database">Хранилище БД</param>
        public GetSpecificModelFromTemplateViewModel(IGetSpecificModelFromTemplate view, IDatabase database)
            : base(view)
        {
            _database = database;
            AddRowCommand = new RelayCommand(AddRow);
            // This command is passed into every row's constructor, so each row carries the command
            // that removes it from DressModels.
            _removeRowCommand = new RelayCommand<DressModelDataModel>(RemoveRow);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Показать диалог
        /// </summary>
        /// <param name="owner">Владелец окна</param>
        /// <param name="template">Шаблон. На основании параметров шаблона будет создана 1я модель (строка в диалоге)</param>
        /// <param name="source">Модель сопоставление которой необходимо найти в шаблоне</param>
        /// <returns>IList{DressModelDataModel}</returns>
        public IList<DressModelDataModel> ShowDialog(object owner, DressModelTemplate template, DressModel source = null)
        {
            // A null template stops the call here, before any row is built from it.
            Assert.ThatAgrumentNotNull(() => template);

            // The first row uses the template argument directly, because _template is only
            // assigned further down.
            var firstNewRow = new DressModelDataModel(template, _database, ViewCore, _removeRowCommand);
            if (source != null)
            {
                IsReadOnlyParams = true;
                // Size and colour are matched by Name against the database lists. FirstOrDefault
                // gives null when no name matches, and that null is passed on to the rows.
                _size = _database.Sizes.FirstOrDefault(x=>x.Name == source.Size.Name);
                _color = _database.Colors.FirstOrDefault(x => x.Name == source.Color.Name);
                _painted = source.Painted;

                // Only the first row gets the source's GTIN. Rows added later receive size, colour
                // and painted flag, but no GTIN.
                firstNewRow.Init(_color, _size, _painted, source?.GTIN);
                firstNewRow.IsReadOnlyParams = IsReadOnlyParams;
            }
            
            // A new collection replaces any list from an earlier call, and the setter raises a
            // change so bindings pick it up.
            DressModels = new ObservableCollection<DressModelDataModel> { firstNewRow };
            firstNewRow.CountInWarehouse = 1;
            // Stored for AddRow, which builds every further row from it.
            _template = template;

            ViewCore.ShowDialog(owner);

            // DialogResult is read after the blocking ShowDialog returns. A false result discards
            // the rows and returns null.
            if (!DialogResult)
            {
                return null;
            }

            // Returns the live collection itself, so the caller sees exactly the rows left after
            // the user's adds and removals.
            return DressModels;
        }

        /// <summary>
        /// Подтвердить выбор
        /// </summary>
        protected override void OK()
        {
            // The loop stops at the first row whose NotIdentical is true, shows one error naming
            // that row's ModelFullName and leaves the dialog open. base.OK runs only when no row
            // is flagged.
            var success = true;
            foreach (var dressModel in DressModels)
            {
                if (dressModel.NotIdentical)
                {
                    success = false;

                    ViewModelLocator.Instance.Get<System.Waf.Applications.Services.IMessageService>().ShowError(ViewCore, $"Наименование на этикетке не уникально! Такая модель не сможет получить корректный GTIN в GS1.\n{dressModel.ModelFullName}");
                    break;
                }
            }
            if (success) base.OK();
        }

        private void AddRow()
        {
            var newRow = new DressModelDataModel(_template, _database, ViewCore, _removeRowCommand);
            // In read-only mode, new rows copy the size, colour and painted values stored by
            // ShowDialog and are locked as well. Otherwise Init is not called on them.
            if (IsReadOnlyParams)
            {
                newRow.IsReadOnlyParams = IsReadOnlyParams;
                newRow.Init(_color, _size, _painted);
            }

            // Every row, whether first or added later, starts with a warehouse count of 1.
            newRow.CountInWarehouse = 1;

            DressModels.Add(newRow);
        }

        private void RemoveRow(DressModelDataModel row)
        {
            // Rows not in the list are ignored, so a repeated removal does nothing.
            if (DressModels.Contains(row))
            {
                DressModels.Remove(row);
            }
        }

        #endregion

        #region Properties

        #region Model binding

        /// <summary>
        /// Только для чтения параметров (размер, упаковка, цвет)
        /// </summary>
        public bool IsReadOnlyParams
        {
            get => _isReadOnlyParams;
            set
            {
                // A change is raised only when the value actually flips.
                if (_isReadOnlyParams == value)
                {
                    return;
                }
                _isReadOnlyParams = value;
                RaisePropertyChanged();
            }
        }

        bool _isReadOnlyParams;

        #endregion

        /// <summary>
        /// Название модели
        /// </summary>
        public string ModelName => _template.ModelName;

        #region Listing

        /// <summary>
        /// Список моделей
        /// </summary>
        public ObservableCollection<DressModelDataModel> DressModels
        {
            get => _dressModels;
            // Private setter: only ShowDialog replaces the list. Rows are added and removed
            // through the collection itself.
            private set
            {
                if (_dressModels == value)
                {
                    return;
                }

                _dressModels = value;
                RaisePropertyChanged();
            }
        }

        ObservableCollection<DressModelDataModel> _dressModels;

        /// <summary>
        /// Добавить строку в диалог
        /// </summary>
        public ICommand AddRowCommand { get; private set; }

        #endregion

        #region State binding

        /// <summary>
        /// Состояние валидации
        /// </summary>
        public bool IsValid
        {
            // True only when both the stored flag and UserAcknowledge are true. For example, with
            // _isValid true and UserAcknowledge false it reports false.
            get => _isValid && UserAcknowledge;
            set
            {
                // The setter compares against the stored flag, not the combined getter value.
                // Setting true while the user has not acknowledged still updates _isValid.
                if (_isValid == value)
                {
                    return;
                }

                _isValid = value;
                RaisePropertyChanged();
            }
        }

        bool _isValid;

        /// <summary>
        /// Подтверждение ознакомленности  пользователя. Если это не так валиданая не пройдена.
        /// </summary>
        public bool UserAcknowledge
        {
            get => _userAcknowledge;
            set
            {
                if (_userAcknowledge == value)
                {
                    return;
                }

                _userAcknowledge = value;
                // IsValid is notified as well, because its getter depends on this value.
                RaisePropertyChanged(nameof(IsValid));
                RaisePropertyChanged();
            }
        }

        bool _userAcknowledge;

        #endregion
        #endregion
    }
}
