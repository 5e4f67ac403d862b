/*
 * Dialog view model that both creates and edits a FurType. Create or Edit sets the heading text,
 * shows the modal view, and on a confirmed DialogResult turns the bound Name and TNVED into a new
 * FurType or writes them back into the edited one. The view binds to Name, TNVED, the TNVEDes
 * choice list and IsValid, and the Required attributes carry the messages for the two inputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Waf.Applications;
using Alnotor.Core.Tests;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
	public class AddFurTypeViewModel : DialogViewModel<IAddFurType>
	{
		private readonly IDatabase _database;
		/// <summary>
		/// Holds the FurType made by Create or passed to Edit.
		/// </summary>
		private FurType _edited;
		private string description;
		private bool isValid;
		private string name;
		private TNVED tnved;

		public AddFurTypeViewModel(IAddFurType view, IDatabase database) : base(view)
		{
			_database = database;
		}

		public FurType Create(IView owner = null)
		{
			Description = "Создание нового вида меха";
			ViewCore.ShowDialog(owner);
			if(DialogResult)
			{
				_edited = new FurType(Name, TNVED);
				return _edited;
			}
			return null;
		}

		public bool Edit(FurType forEdit, IView owner)
		{
			Assert.ThatAgrumentNotNull(() => forEdit);
			Description = "Редактирование вида меха";
			// The form fields are filled from forEdit before the dialog shows, and the entity is
			// written back only after confirmation, so cancelling leaves forEdit unchanged.
			_edited = forEdit;
			Name = forEdit.Name;
			TNVED = forEdit.TNVED;
			ViewCore.ShowDialog(owner);
			if(DialogResult)
			{				
				_edited.Name = Name;
				_edited.TNVED = TNVED;
				return true;
			}
			return false;
		}

        public string Description
		{
			get { return description; }
			set
			{
				// The ordinal comparison skips the notification when the text is unchanged, so
				// bindings are not refreshed for nothing.
				if(string.Equals(description, value, StringComparison.Ordinal))
					return;
				description = value;
				RaisePropertyChanged("Description");
			}
		}

		public bool IsValid
		{
			get { return isValid; }
			set
			{
				if(isValid == value)
					return;
				isValid = value;
				RaisePropertyChanged("IsValid");
			}
		}

		[Required(ErrorMessage = "Требуется указать непустое наименование", AllowEmptyStrings = false)]
		public string Name
		{
			get { return name; }
			set
			{
				if(string.Equals(name, value, StringComparison.Ordinal))
					return;
				name = value;
				RaisePropertyChanged("Name");
			}
		}

		[Required(ErrorMessage = "Требуется указать ТНВЭД")]
		public TNVED TNVED
		{
			get { return tnved; }
			set
			{
				if(Equals(tnved, value))
					return;
				tnved = value;
				RaisePropertyChanged("TNVED");
			}
		}

		/// <summary>
		/// Evaluated on every read: one Number value is filtered out of the choice list and the
		/// rest are sorted by Number.
		/// </summary>
		public IEnumerable<TNVED> TNVEDes => _database.TNVEDes.Where(x => x.Number != "4303101010").OrderBy(x => x.Number);
	}
}
