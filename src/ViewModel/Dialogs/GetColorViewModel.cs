/*
 * Drives a modal color picker for one model template and size. ShowDialog stores the template and
 * size, clears any earlier choice, rebuilds the wrapped color list and then blocks on the view.
 * SelectColor stores the clicked color and closes the view, so ShowDialog returns that color, or
 * null if the window was closed some other way. The edit, delete and add commands change the
 * database color collection directly and save at once. The SynchronizingCollection presents each
 * color as a ColorDataModel that carries the three row commands and a flag from
 * HasModelStateHelper.
 */
using GalaSoft.MvvmLight.Command;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels;
using System.Waf.Applications;
using System.Waf.Foundation;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
    public class GetColorViewModel : ViewModel<IGetColor>
    {
        DressModelTemplate _template;
        Size _size;
        Color _color;

        IDatabase _databaseService;
        ICollection<Color> _colors;
        SynchronizingCollection<ColorDataModel, Color> _wrappedColors;

        private ICommand _selectSizeCommand;
        private ICommand _editSizeCommand;
        private ICommand _deleteSizeCommand;
        private ICommand _addCustomColorCommand;

        public GetColorViewModel(IGetColor view, IDatabase databaseService)
            : base(view)
        {
            _databaseService = databaseService;

            _selectSizeCommand = new RelayCommand<Color>(SelectColor);
            _editSizeCommand = new RelayCommand<Color>(EditColor);
            _deleteSizeCommand = new RelayCommand<Color>(DeleteColor);

            // The collection is taken once, in the constructor; the Colors property stays null
            // until ShowDialog has called Init.
            _colors = databaseService.Colors;
        }

        void Init()
        {
            // The wrapper is rebuilt on every ShowDialog because each row's flag depends on
            // _template and _size, so this must run after those fields are assigned.
            _wrappedColors = new SynchronizingCollection<ColorDataModel, Color>(
                _colors, c => new ColorDataModel(c, _editSizeCommand, _deleteSizeCommand, _selectSizeCommand
                    , HasModelStateHelper.HasModelWithGTIN(_template, _size, c)));
        }

        void DeleteColor(Color color)
        {
            // Removal happens only after the user confirms through QuestionHelper.DoDelete, and
            // SaveChanges runs inside that confirmation callback.
            if (color == null || !_colors.Contains(color))
                throw new ArgumentNullException("size");

            QuestionHelper.DoDelete(color.Name, ViewCore, () =>
            {
                _colors.Remove(color);
                _databaseService.SaveChanges();
            });
        }

        void EditColor(Color color)
        {
            // Changes are saved only when the edit dialog returns true.
            if (ViewModelLocator.Instance.AddNewEntity.Edit(color, "Редактирование цвета", x =>x.Name, ViewCore, 80))
                _databaseService.SaveChanges();
        }

        void SelectColor(Color color)
        {
            _color = color;
            ViewCore.Close();
        }

        public Color Color
        {
            get { return _color; }
            set
            {
                if (_color == value) return;
                SetProperty(ref _color, value, () => Color);
                RaisePropertyChanged("Color");
            }
        }

        public ICollection<ColorDataModel> Colors { get { return _wrappedColors; } }

        public ICommand AddCustomColorCommand
        {
            get
            {
                // The command is created on first access and reused afterwards; a null result from
                // CreateNew means nothing was entered, so nothing is added or saved.
                return _addCustomColorCommand ?? (_addCustomColorCommand = new RelayCommand(() =>
                {
                    var color = ViewModelLocator.Instance.AddNewEntity.CreateNew<Color>("Новый цвет", x => x.Name, this.ViewCore, 80);
                    if (color != null)
                    {
                        _colors.Add(color);
                        this._databaseService.SaveChanges();
                    }
                }));
            }
        }

        public Color ShowDialog(DressModelTemplate template, Size size, object owner)
        {
            _template = template;
            _size = size;
            // Clearing the field means that closing the dialog without a selection returns null
            // rather than the color chosen in the previous call.
            _color = null;
            Init();
            ViewCore.ShowDialog(owner);
            return Color;
        }
    }
}
