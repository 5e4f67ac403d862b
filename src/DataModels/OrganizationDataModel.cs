/*
 * Editable buffer over an Organization: the entity's values are copied into change-notifying
 * properties and edited there, and they reach the entity only when ApplyChanges is called. Refresh
 * copies the other way and discards unsaved edits. FullName, GLN and INN carry Required validation
 * attributes. IsFavoriteEditable works differently from the rest: it reads and writes the entity
 * directly and saves the database at once, without going through ApplyChanges.
 */
using Alnotor.RFID.KIZ.DB;
using System.Waf.Applications;
using System.ComponentModel.DataAnnotations;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Alnotor.RFID.KIZ.WPF.Services;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
	public class OrganizationDataModel : DataModel
	{
		public OrganizationDataModel(Organization organization)
		{
			this.InnerObject = organization;
			// Refresh goes through the setters, so a change event fires for each field that
			// differs from its default.
			this.Refresh();
		}

		public OrganizationDataModel()
		{
			this.InnerObject = new Organization();
			// The parameterless constructor starts from an empty Organization and skips Refresh,
			// so every buffered field keeps its default.
			this.IsNew = true;
		}

		private bool _IsNew = false;
		private string _FullName;
		private string _GLN;
		private string _INN;
		private string _KPP;
		private string _Address;
		private bool _IsFromExternal;
		private bool _IsFavorite;

		public Organization InnerObject { get; }

		public bool IsNew
		{
			get
			{
				return this._IsNew;
			}
			set
			{
				if (this._IsNew != value)
				{
					this._IsNew = value;
					this.RaisePropertyChanged("IsNew");
				}
			}
		}

		[Required(ErrorMessage = "Необходимо ввести наименование")]
		public string FullName
		{
			get
			{
				return this._FullName;
			}
			set
			{
				// Because the comparison is ordinal, a change in letter case alone still counts as
				// an edit and raises a notification.
				if (!string.Equals(this._FullName, value, System.StringComparison.Ordinal))
				{
					this._FullName = value;
					this.RaisePropertyChanged("FullName");
				}
			}
		}

		[Required(ErrorMessage = "Необходимо ввести GLN")]
		public string GLN
		{
			get
			{
				return this._GLN;
			}
			set
			{
				if (!string.Equals(this._GLN, value, System.StringComparison.Ordinal))
				{
					this._GLN = value;
					this.RaisePropertyChanged("GLN");
				}
			}
		}

		[Required(ErrorMessage = "Необходимо ввести ИНН")]
		public string INN
		{
			get
			{
				return this._INN;
			}
			set
			{
				if (!string.Equals(this._INN, value, System.StringComparison.Ordinal))
				{
					this._INN = value;
					this.RaisePropertyChanged("INN");
				}
			}
		}

		public string KPP
		{
			get
			{
				return this._KPP;
			}
			set
			{
				if (!string.Equals(this._KPP, value, System.StringComparison.Ordinal))
				{
					this._KPP = value;
					this.RaisePropertyChanged("KPP");
				}
			}
		}

		public string Address
		{
			get
			{
				return this._Address;
			}
			set
			{
				if (!string.Equals(this._Address, value, System.StringComparison.Ordinal))
				{
					this._Address = value;
					this.RaisePropertyChanged("Address");
				}
			}
		}

		public bool IsFromExternal
		{
			get
			{
				return this._IsFromExternal;
			}
			set
			{
				if (this._IsFromExternal != value)
				{
					this._IsFromExternal = value;
					this.RaisePropertyChanged("IsFromExternal");
				}
			}
		}

		public bool IsFavorite
		{
			get
			{
				return this._IsFavorite;
			}
			set
			{
				if (this._IsFavorite != value)
				{
					this._IsFavorite = value;
					this.RaisePropertyChanged("IsFavorite");
				}
			}
		}

		public bool IsFavoriteEditable
		{
			get
			{
				return this.InnerObject.Favorite;
			}
			set
			{
				// The new value is compared against the entity's current flag, so setting the same
				// value triggers no database save.
				if (this.IsFavoriteEditable != value)
				{
					this.InnerObject.Favorite = value;
					// Saves immediately through the IDatabase resolved from ViewModelLocator; the
					// buffered IsFavorite copy is not updated here.
					ViewModelLocator.Instance.GetInstance<IDatabase>().SaveChanges();
					this.RaisePropertyChanged("IsFavoriteEditable");
				}
			}
		}

		public void ApplyChanges()
		{
			// Copies every buffered field onto the entity without saving anything; persisting is
			// left to the caller.
			this.InnerObject.Favorite = this.IsFavorite;
			this.InnerObject.IsFromExternalSource = this.IsFromExternal;
			this.InnerObject.Address = this.Address;
			this.InnerObject.INN = this.INN;
			this.InnerObject.KPP = this.KPP;
			this.InnerObject.GLN = this.GLN;
			this.InnerObject.FullName = this.FullName;
		}

		public void Refresh()
		{
			this.IsFavorite = this.InnerObject.Favorite;
			this.IsFromExternal = this.InnerObject.IsFromExternalSource;
			this.Address = this.InnerObject.Address;
			this.INN = this.InnerObject.INN;
			this.KPP = this.InnerObject.KPP;
			this.GLN = this.InnerObject.GLN;
			this.FullName = this.InnerObject.FullName;
		}
	}
}
