/*
 * Dialog view model that shows remain movements and lets the user reverse one. ShowDialog limits
 * List to the movements of the given remains, while ShowAsMain clears that filter and lists every
 * movement in the database, so _remains decides what updateList loads. UndoCommand books a
 * counter-movement with the opposite shift through the remains manager, then reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications.Services;
using System.Windows.Input;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
	public class RemainMovementViewModel : DialogViewModel<IRemainMovementView>
	{
		#region Поля
		private ICollection<RemainsDataModel> _remains;
		private IEnumerable<RemainMovement> list;

		private ICommand undoCommand;
		#endregion

		#region Свойства
		public IEnumerable<RemainMovement> List
		{
			get { return list;}
			private set
			{
				if(Equals(list, value))
					return;
				list = value;
				RaisePropertyChanged("List");
			}
		}

		public ICommand UndoCommand
		{
			get { return undoCommand; }
			private set
			{
				if(Equals(undoCommand, value))
					return;
				undoCommand = value;
				RaisePropertyChanged("UndoCommand");
			}
		}

		/// <summary>
		/// Reflects AdminMode from KIZSettings at the moment it is read.
		/// </summary>
		public bool IsExAdmin { get { return ConfigBase<KIZSettings>.Instance.AdminMode; } }
		#endregion

		public RemainMovementViewModel(IRemainMovementView view)
			: base(view)
		{
			UndoCommand = new RelayCommand<RemainMovement>(UndoMovement);
		}

		private void UndoMovement(RemainMovement mov)
		{
			try
			{
				// The undo goes ahead only when the movement's KIZ leads to an owner with a
				// DressModel; otherwise the command does nothing.
				if(mov?.KIZ?.Owner?.DressModel != null)
				{
					var desc = "";
					// Descriptions record undo depth: a movement described as X is undone as
					// "Отмены движения(X)", undoing that gives "ДеОтмены движения(X)", and that
					// last form is refused here, so a movement can be reversed and re-applied but
					// no further.
					if(mov.Description != null && mov.Description.StartsWith("ДеОтмены движения"))
					{
						ViewModelLocator.Instance.GetInstance<System.Waf.Applications.Services.IMessageService>().ShowError("Невозможно отменить данное действие!");
						return;
					}

					if(mov.Description != null && mov.Description.StartsWith("Отмены движения"))
					{
						desc = "Де" + mov.Description;
					}
					else
					{
						desc = "Отмены движения(" + mov.Description + ")";
					}
					// Negating Shift cancels the original quantity, so a shift of 5 is booked as
					// -5 on the same model, store and KIZ.
					ViewModelLocator.Instance.GetInstance<IDatabase>().DatabaseManagerFactory.RemainsManager.AddToRemains(mov.DressModel, -mov.Shift, mov.Store, mov.KIZ, true, desc);
					updateList();
				}
			}
			catch(Exception e)
			{
				ViewModelLocator.Instance.GetInstance<System.Waf.Applications.Services.IMessageService>().ShowError(e.Message);
			}
		}

		private void updateList()
		{
			if(_remains != null)
			{
				// Flattens the movements of every remain in the filter into one sequence.
				List = _remains.SelectMany(x => x.Remain.RemainMovements);
			}
			else
			{
				List = ViewModelLocator.Instance.GetInstance<IDatabase>().RemainMovements;
			}
			RaisePropertyChanged(() => List);
		}

		public void ShowDialog(object owner, ICollection<RemainsDataModel> remains)
		{
			_remains = remains;
			updateList();
			ViewCore.ShowDialog(owner);
		}

		public void ShowAsMain(object owner)
		{
			_remains = null;
			updateList();
			ViewModelLocator.Instance.GetInstance<IShowContentService>().ShowAsMain(owner, "Движения");
		}
	}
}
