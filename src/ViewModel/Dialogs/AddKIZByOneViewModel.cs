/*
 * Dialog view model for registering KIZ entries one at a time, either typed in or delivered by a
 * barcode scanner. Both paths end in Add: NewBarcodeCommand clears the view's masked input, copies
 * the scanned code into KIZSign and calls Add, while AddCommand calls Add directly. Add normalizes
 * and validates the number, requires a KIZ type, rejects numbers already in the database and then
 * saves a new KIZEntity. Each outcome is reported through the shared Message rather than by
 * exceptions or return values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.Helpers;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;
using System.Waf.Applications.Services;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
	public class AddKIZByOneViewModel : DialogViewModel<IAddKIZByOne>
	{
		private readonly IDatabase _database;
		private string kizSign;
		private KIZDescription kizDescription;
		private StatusMessage message;
		private bool isValid;
		private ICommand addCommand;
		private ICommand newBarcodeCommand;

		public AddKIZByOneViewModel (IAddKIZByOne view, IDatabase database) : base(view)
		{
			_database = database;

			AddCommand = new RelayCommand(Add);

			NewBarcodeCommand = new RelayCommand<string>(NewBarcode);

			// Message is created once here because Add calls Set on it without checking for null.
			Message = new StatusMessage();
		}

		public void ShowDialog(object owner)
		{
			ViewCore.ShowDialog(owner);
		}


		[Required(AllowEmptyStrings = false, ErrorMessage = "Требуется указать номер КИЗ")]
		public string KIZSign
		{
			get { return kizSign; }
			set
			{
				if (string.Equals(kizSign, value, StringComparison.Ordinal))
					return;
				kizSign = value;
				RaisePropertyChanged("KIZSign");
			}
		}

		[Required(AllowEmptyStrings = false, ErrorMessage = "Требуется указать тип КИЗ")]
		public KIZDescription KizDescription
		{
			get { return kizDescription; }
			set
			{
				if (Equals(kizDescription, value))
					return;
				kizDescription = value;
				RaisePropertyChanged("KizDescription");
			}
		}

		/// <summary>
		/// Rebuilt by KIZHelper on each read of the property.
		/// </summary>
		public List<KIZDescription> KizDescriptions => KIZHelper.GetKIZDescriptions();

		/// <summary>
		/// Сообщение о результатах
		/// </summary>
		public StatusMessage Message
		{
			get { return message; }
			private set
			{
				if(Equals(message, value))
					return;
				message = value;
				RaisePropertyChanged("Message");
			}
		}

		/// <summary>
		/// Read from the KIZSettings instance on every access.
		/// </summary>
		public int ScanerTimeOut => ConfigBase<KIZSettings>.Instance.ScanerTimeOut;

		public bool IsValid
		{
			get
			{
				return isValid;
			}
			set
			{
				if(isValid == value)
					return;
				isValid = value;
				RaisePropertyChanged("IsValid");
			}
		}

		public ICommand AddCommand
		{
			get
			{
				return addCommand;
			}
			private set
			{
				if (Equals(addCommand, value))
					return;
				addCommand = value;
				RaisePropertyChanged("AddCommand");
			}
		}

		public ICommand NewBarcodeCommand
		{
			get
			{
				return newBarcodeCommand;
			}
			private set
			{
				if (Equals(newBarcodeCommand, value))
					return;
				newBarcodeCommand = value;
				RaisePropertyChanged("NewBarcodeCommand");
			}
		}

		private void NewBarcode(string barcode)
		{
			// The masked input is cleared before the number is added, so the next scan starts on
			// an empty field.
			ViewCore.ClearMaskedTextbox();
			KIZSign = barcode;
			Add();
		}

		public void Add()
		{
			// A null KIZSign becomes an empty string; NormalizeAndValidate may rewrite strRes
			// through ref, and from here on the rewritten value is what is reported, checked and
			// stored.
			string strRes = KIZSign ?? string.Empty;
			if(!KIZHelper.NormalizeAndValidate(ref strRes))
			{
				Message.Set(StatusType.Error, "КИЗ имеет ошибочный номер: {0}", strRes);
				return;
			}
			else
			{
				// This branch only sets an error message; nothing else runs because the rest of
				// the work sits in the else.
				if (KizDescription == null)
					Message.Set(StatusType.Error, "Требуется указать тип КИЗ");
				else
				{
					// The duplicate check ignores case, so a number that differs from a stored one
					// only in letter case is refused.
					if (_database.KIZEntities.Any(x => x.SignNum.EqualsIgnoreCase(strRes)))
					{
						Message.Set(StatusType.Error, "КИЗ номер {0} уже существует", strRes);
						return;
					}

					// Type, origin and size are all copied from the chosen KizDescription, and
					// SaveChanges follows right after Add, so each accepted KIZ is persisted at
					// once.
					var newEntity = new KIZEntity
					{
                        SignNum = strRes,
						SignType = KizDescription.SignType,
						OriginId = KizDescription.SignOrigin,
						SignSizeType = KizDescription.SignSize,
                    };
                    _database.KIZEntities.Add(newEntity);
					_database.SaveChanges();
					Message.Set(StatusType.Info, "КИЗ номер {0} успешно добавлен", strRes);
				}
			}
		}
	}
}
