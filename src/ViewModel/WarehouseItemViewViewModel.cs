/*
 * Dialog view model that shows one warehouse item and lets the user hide single fields or restore
 * all of them. The per-field visibility flags live in the shared KIZSettings instance and are
 * saved after each change. ShowDialog stores the item, opens the window through the base class,
 * then raises Visibility so bindings read the current flags. A separate command opens the
 * remain-movement dialog for the item's Remains, owned by this view.
 */
using System;
using System.Linq;
using Alnotor.Core;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
	public class WarehouseItemViewViewModel : DialogViewModel<View.Abstract.IWarehouseItemView>
	{
		private RelayCommand<string> _hideFieldCommand;

		public WarehouseItemViewViewModel(View.Abstract.IWarehouseItemView view) : base(view)
		{
			HideFieldCommand = new RelayCommand<string>(HideField);
			ShowAllFieldsCommand = new RelayCommand(ShowAllFields, ShowAllFieldsCommandCanExecute);
			ViewMovments = new RelayCommand(ViewMovmentsExecute);
		}

		public RelayCommand<string> HideFieldCommand
		{
			get { return _hideFieldCommand; }
			private set
			{
				if (Equals(_hideFieldCommand, value)) return;
				_hideFieldCommand = value; 
				RaisePropertyChanged(()=> HideFieldCommand);
			}
		}

		public RelayCommand ShowAllFieldsCommand { get; }

		public RelayCommand ViewMovments { get; }

		private WarehouseItemDataModel _warehouseItem;
		public WarehouseItemDataModel WarehouseItem
		{
			get { return _warehouseItem; }
			private set
			{
				if (Equals(_warehouseItem, value)) return;
				_warehouseItem = value;
				RaisePropertyChanged(()=>WarehouseItem);
			}
		}

		public bool NormalMode => !KIZSettings.Instance.AdminMode;

		public System.Collections.Generic.Dictionary<string, bool> Visibility => KIZSettings.Instance.WarehouseItemVisibility;

		private bool ShowAllFieldsCommandCanExecute()
		{
			// Enabled only while at least one field is hidden; an empty dictionary gives false.
			return Visibility.Values.Any(x => !x);
		}

		private void HideField(string field)
		{
			// The indexer adds the key if it is missing, so an unknown field name becomes a new
			// hidden entry.
			Visibility[field] = false;
			KIZSettings.Instance.Save();
			ShowAllFieldsCommand.RaiseCanExecuteChanged();
			// The dictionary is changed in place, so the change is announced explicitly for
			// bindings to re-read it.
			RaisePropertyChanged(() => Visibility);
		}

		private void ViewMovmentsExecute()
		{
			// With no item set, null is passed as the remains.
			ViewModelLocator.Instance.GetInstance<RemainMovementViewModel>().ShowDialog(ViewCore, WarehouseItem?.Remains);
		}

		private void ShowAllFields()
		{
			// Keys are copied first so the loop does not enumerate the key collection while the
			// dictionary is written.
			foreach (string key in Visibility.Keys.ToList())
			{
				Visibility[key] = true;
			}
			KIZSettings.Instance.Save();
			RaisePropertyChanged(()=> Visibility);
		}

		public void ShowDialog(object owner, WarehouseItemDataModel warehouseItem, Action okAction = null, Action cancelAction = null)
		{
			WarehouseItem = warehouseItem;
			ShowAsDialogWindow(owner, okAction, cancelAction);
			RaisePropertyChanged(() => Visibility);
		}
	}
}
