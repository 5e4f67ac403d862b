/*
 * Backs a dialog that creates or edits a dress model template. It mirrors the template's fields as
 * bindable properties and lets the user pick or add directory entries: label names, countries,
 * manufacturers, brands, fur types and declarations. It then writes the values back in Save. The
 * Country selection decides the Manufacturers list, and Manufacturer decides BrandNames, so each
 * setter re-raises the lists that depend on it and most of them rebuild FullName. ShowDialog
 * either starts empty or calls Edit to load a template and its remains. Save copies the properties
 * into _editModel, saves the database, hands the result to _selectAfter, then moves it to
 * _savedModel and clears _editModel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
using GalaSoft.MvvmLight.Command;
using Ninject;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

using System.Collections;
using System.Waf.Applications;
using System.Waf.Applications.Services;


namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
	public class CreateDressModelTemplateViewModel : DialogViewModel<ICreateDressModelTemplate>
	{
		/// <summary>
		/// Wraps any object with a check state; Name is taken from Object.ToString(), which is why
		/// setting Object also raises "Name", and Name needs a non-null Object.
		/// </summary>
		public class ObjectCheckable : GalaSoft.MvvmLight.ObservableObject
		{
			public ObjectCheckable(object obj)
			{
				Object = obj;
			}

			/// <summary>
			/// Static, so one handler receives toggles from every instance; a subscriber stays
			/// attached until it unsubscribes.
			/// </summary>
			public static event EventHandler CheckedChanged;

			private object _object;

			public object Object
			{
				get
				{
					return _object;
				}

				set
				{
					// Uses object.Equals, so value equality decides here, unlike the identity
					// checks used by the entity setters below.
					if (global::System.Object.Equals(_object, value))
					{
						return;
					}

					_object = value;
					RaisePropertyChanged("Name");
					RaisePropertyChanged("Object");
				}
			}

			private bool _isChecked;

			public bool IsChecked
			{
				get
				{
					return _isChecked;
				}

				set
				{
					if (_isChecked == value)
					{
						return;
					}

					_isChecked = value;
					RaisePropertyChanged("IsChecked");
					// Raised only after the field and the "IsChecked" notification are updated, so
					// handlers read the new value.
					if (CheckedChanged != null)
					{
						CheckedChanged(this, EventArgs.Empty);
					}

					this.RaisePropertyChanged<bool>(() => IsChecked);
				}
			}

			public string Name => Object.ToString();
		}

		/// <summary>
		/// Template being edited; null or ID 0 makes IsNew true, and a successful Save clears it
		/// after copying it to _savedModel.
		/// </summary>
		private DressModelTemplate _editModel;
		private readonly IDatabase _database;
		private readonly IShowContentService _showContentService;
		private readonly IMessageService _messageService;
		private readonly INotificationService _notifyService;
		/// <summary>
		/// Receives the saved template from Save, or the recovered one from TryRecover.
		/// </summary>
		private Action<DressModelTemplate> _selectAfter;
		/// <summary>
		/// Lets the first ShowDialog overload return the saved template even though Save has
		/// already set _editModel to null.
		/// </summary>
		private DressModelTemplate _savedModel;

		public CreateDressModelTemplateViewModel(ICreateDressModelTemplate view, IDatabase databaseService,
			IShowContentService showContentService, IMessageService messageService, INotificationService notifyService)
			: base(view)
		{
			_database = databaseService;
			_showContentService = showContentService;
			_messageService = messageService;
			_notifyService = notifyService;
			IsDialog = true;
			CanEdit = true;
			// Picks the declaration whose name equals the configured default; if none matches,
			// Declaration stays null and its Required rule stays unmet.
			var defaultDeclaration = Declarations.FirstOrDefault(dd =>
				dd.Item.Name == ConfigBase<KIZSettings>.Instance.DefaultModelDeclaration);
			Declaration = defaultDeclaration?.Item;
		}

		/// <summary>
		/// Chooses the title from IsNew, so it shows the edit title only while _editModel is a
		/// stored template with a non-zero ID.
		/// </summary>
		public string Title => !IsNew ? "Редактирование модели" : "Заведение новой модели";

		#region ModelName

		public const string ModelNamePropertyName = "ModelName";

		private string _modelName;

		[Required(ErrorMessage = "Требуется указать имя модели")]
		[StringLength(128)]
		public string ModelName
		{
			get
			{
				return _modelName;
			}

			set
			{
				if (_modelName == value)
				{
					return;
				}

				_modelName = value;
				RaisePropertyChanged(ModelNamePropertyName);
				// Setters that feed the long name call GenerateFullName after notifying, so
				// FullName always follows the latest selection.
				GenerateFullName();
			}
		}

		#endregion
		#region LabelName

		public const string PathToMainImagePropertyName = "PathToMainImage";

		private string _pathToMainImage = "";

		public string PathToMainImage
		{
			get
			{
				// The getter returns the path passed through ImageHelper.GetImagePath, while the
				// setter compares against the raw field, so a read value can differ from the one
				// assigned.
				return ImageHelper.GetImagePath(_pathToMainImage);
			}

			set
			{
				if (_pathToMainImage == value)
				{
					return;
				}

				_pathToMainImage = value;
				RaisePropertyChanged(PathToMainImagePropertyName);
			}
		}

		public const string LabelNamePropertyName = "LabelName";

		private LabelName _labelName;

		[Required(ErrorMessage = "Требуется указать тип модели")]
		public LabelName LabelName
		{
			get
			{
				return _labelName;
			}

			set
			{
				// Entity setters compare by identity, so a different instance with the same data
				// still counts as a change.
				if (ReferenceEquals(_labelName, value))
				{
					return;
				}

				_labelName = value;
				RaisePropertyChanged(LabelNamePropertyName);
				GenerateFullName();
			}
		}

		/// <summary>
		/// Rebuilt on every read; OrderBy(!IsDefault) puts defaults first because false sorts
		/// before true, then names alphabetically. Raising LabelNames therefore makes bindings
		/// fetch a fresh list.
		/// </summary>
		public SynchronizingCollection<LabelNameDataModel, LabelName> LabelNames
			=> new SynchronizingCollection<LabelNameDataModel, LabelName>(
				_database.LabelNames.OrderBy(x => !x.IsDefault).ThenBy(x => x.Name),
				x => new LabelNameDataModel(x, item => EditItem(item), item => DeleteItem(item, _database.LabelNames)));

		/// <summary>
		/// Dispatches on the runtime type. Declaration, FurType and Manufacturer use their own
		/// editors; any other entity, such as LabelName or BrandName, goes through the generic
		/// AddNewEntity editor. After a confirmed edit the database is saved and the entity is
		/// selected again, so the combo box shows the changed text.
		/// </summary>
		private void EditItem(IEditableDirectoryItemBase entity)
		{
			// Text for the editor comes from the type's Description attribute and is null when the
			// type has none.
			var fullName = GetDescriptionOfType(entity);
			if (entity is Declaration)
			{
				if (DeclarationView.Edit((Declaration)entity))
				{
					_database.SaveChanges();
					Declaration = entity as Declaration;
				}
			}
			else if (entity is FurType)
			{
				var fm = ViewModelLocator.Instance.GetInstance<AddFurTypeViewModel>();
				if (fm.Edit(entity as FurType, ViewCore))
				{
					_database.SaveChanges();
					FurType = entity as FurType;
				}
			}
			else if (entity is Manufacturer)
			{
				var m = ViewModelLocator.Instance.GetInstance<ManufacturerEditViewModel>();
				if (m.ShowDialog(ViewCore, entity as Manufacturer) == true)
				{
					_database.SaveChanges();
					Manufacturer = entity as Manufacturer;
				}
			}
			else
			{
				var editModel = ViewModelLocator.Instance.AddNewEntity;

				var result = editModel.Edit(entity, fullName, l => l.Name, ViewCore, getTextLength(entity));

				if (result)
				{
					_database.SaveChanges();
					// Refreshes the label list so the edited name appears in it before the
					// selection is reapplied.
					RaisePropertyChanged(() => LabelNames);
					if (entity is LabelName)
					{
						LabelName = entity as LabelName;
						return;
					}

					if (entity is BrandName)
					{
						BrandName = (entity as BrandName);
					}
				}
			}
		}

		/// <summary>
		/// Maximum text length for the generic editor: LabelName 1024, Manufacturer 70, BrandName
		/// 128, any other type 10000.
		/// </summary>
		private int getTextLength(IEditableDirectoryItemBase entity)
		{
			if (entity is LabelName)
			{
				return 1024;
			}

			if (entity is Manufacturer)
			{
				return 70;
			}

			if (entity is BrandName)
			{
				return 128;
			}

			return 10000;
		}

		private void DeleteItem<T>(T obj, ICollection<T> collection)
			where T : IEditableDirectoryItemBase
		{
			// The removal is passed as a callback to QuestionHelper.DoDelete, which decides
			// whether it runs; all five lists are re-raised afterwards because the item may belong
			// to any of them.
			QuestionHelper.DoDelete(obj.Name, ViewCore, () => collection.Remove(obj));
			RaisePropertyChanged(() => Manufacturers);
			RaisePropertyChanged(() => BrandNames);
			RaisePropertyChanged(() => FurTypes);
			RaisePropertyChanged(() => LabelNames);
			RaisePropertyChanged(() => Declarations);
		}

		/// <summary>
		/// CreateNew returns null when the user cancels; only a created entity is added, saved and
		/// selected.
		/// </summary>
		private void NewLabelName()
		{
			var desc = GetDescriptionOfType(typeof(LabelName));
			var entity = ViewModelLocator.Instance.AddNewEntity
				.CreateNew<LabelName>(desc, l => l.Name, ViewCore, 1024);

			if (entity != null)
			{
				_database.LabelNames.Add(entity);
				_database.SaveChanges();
				LabelName = entity;
			}
		}

		#endregion
		#region SleeveType

		public const string SleeveTypePropertyName = "SleeveType";

		private SleeveType _sleeveType;

		public SleeveType SleeveType
		{
			get
			{
				return _sleeveType;
			}
			set
			{
				if (ReferenceEquals(_sleeveType, value))
				{
					return;
				}

				_sleeveType = value;
				RaisePropertyChanged(SleeveTypePropertyName);
			}
		}

		public IEnumerable<SleeveType> SleeveTypes
			=> _database.SleeveTypes.OrderBy(x => x.ID);

		#endregion
		#region CollarType

		public const string CollarTypePropertyName = "CollarType";

		private CollarType _collarType;

		public CollarType CollarType
		{
			get
			{
				return _collarType;
			}
			set
			{
				if (ReferenceEquals(_collarType, value))
				{
					return;
				}

				_collarType = value;
				RaisePropertyChanged(CollarTypePropertyName);
			}
		}

		public IEnumerable<CollarType> CollarTypes
			=> _database.CollarTypes.OrderBy(x => x.ID);

		#endregion
		#region HasHood

		public const string HasHoodPropertyName = "HasHood";

		private bool? _hasHood;

		public bool? HasHood
		{
			get
			{
				return _hasHood;
			}
			set
			{
				if (_hasHood == value)
				{
					return;
				}

				_hasHood = value;
				RaisePropertyChanged(HasHoodPropertyName);
			}
		}

		#endregion
		#region Country

		public const string CountryPropertyName = "Country";

		private Country _country;

		[Required(ErrorMessage = "Требуется указать страну изготовления")]
		public Country Country
		{
			get
			{
				return _country;
			}
			set
			{
				if (ReferenceEquals(_country, value))
				{
					return;
				}

				_country = value;
				// Manufacturers is derived from Country, and both add commands are re-raised so
				// bindings re-read them once the country changes.
				RaisePropertyChanged(() => Manufacturers);
				RaisePropertyChanged(() => AddNewCommand);
				RaisePropertyChanged(() => AddNewFromComboBoxCommand);
				RaisePropertyChanged(CountryPropertyName);
				GenerateFullName();
			}
		}

		/// <summary>
		/// Countries with an Index, ordered by it, form the popular list; those without one,
		/// ordered by ID, form OtherCountries, so the two lists split all countries between them.
		/// ToList takes a snapshot on each read.
		/// </summary>
		public SynchronizingCollection<DataModelBase<Country>, Country> PopularCountries => new SynchronizingCollection<DataModelBase<Country>, Country>(
		   _database.Countries.Where(x => x.Index != null).OrderBy(x => x.Index).ToList(),
		   x => new DataModelBase<Country>(x));

		public SynchronizingCollection<DataModelBase<Country>, Country> OtherCountries => new SynchronizingCollection<DataModelBase<Country>, Country>(
		   _database.Countries.Where(x => x.Index == null).OrderBy(x => x.ID).ToList(),
		   x => new DataModelBase<Country>(x));

		#endregion
		#region Manufacturer

		public const string ManufacturerPropertyName = "Manufacturer";

		private Manufacturer _manufacturer;

		[Required(ErrorMessage = "Требуется указать производителя")]
		public Manufacturer Manufacturer
		{
			get
			{
				return _manufacturer;
			}
			set
			{
				if (ReferenceEquals(_manufacturer, value))
				{
					return;
				}

				_manufacturer = value;
				RaisePropertyChanged(() => BrandNames);
				RaisePropertyChanged(() => AddNewCommand);
				RaisePropertyChanged(() => AddNewFromComboBoxCommand);
				RaisePropertyChanged(ManufacturerPropertyName);
				GenerateFullName();
			}
		}

		/// <summary>
		/// Does nothing without a Country because the new manufacturer is attached to it.
		/// </summary>
		private void NewManufacturer()
		{
			if (Country == null)
			{
				return;
			}

			var desc = GetDescriptionOfType(typeof(Manufacturer));

			var m = ViewModelLocator.Instance.GetInstance<ManufacturerEditViewModel>();
			// Passing null asks the manufacturer dialog to create a new entry; only a true result
			// together with a non-null Manufacturer is stored.
			if (m.ShowDialog(ViewCore, null) == true)
			{
				var entity = m.Manufacturer;

				if (entity != null)
				{
					// The database's UnknowBrandName is added first, so a new manufacturer already
					// has one brand to pick.
					entity.BrandNames.Add(_database.UnknowBrandName);
					Country.Manufacturers.Add(entity);
					_database.SaveChanges();
					Manufacturer = entity;
					RaisePropertyChanged(() => Manufacturers);
				}
			}
		}

		/// <summary>
		/// Null when no Country is chosen; here OrderBy(IsDefault) puts non-default manufacturers
		/// first, then sorts by name.
		/// </summary>
		public SynchronizingCollection<ManufacturerDataModel, Manufacturer> Manufacturers
			=> Country == null
				? null
				: new SynchronizingCollection<ManufacturerDataModel, Manufacturer>(
					Country.Manufacturers.OrderBy(x => x.IsDefault).ThenBy(x => x.Name),
					x => new ManufacturerDataModel(x, item => EditItem(item), item => DeleteItem(item, Country.Manufacturers)));

		#endregion
		#region BrandName

		public const string BrandNamePropertyName = "BrandName";

		private BrandName _brandName;

		[Required(ErrorMessage = "Требуется указать бренд")]
		public BrandName BrandName
		{
			get
			{
				return _brandName;
			}
			set
			{
				if (ReferenceEquals(_brandName, value))
				{
					return;
				}

				_brandName = value;
				RaisePropertyChanged(BrandNamePropertyName);
				GenerateFullName();
			}
		}
		#endregion
		#region CanEdit

		private bool _canEdit;

		public bool CanEdit
		{
			get
			{
				return _canEdit;
			}

			set
			{
				if (_canEdit == value)
				{
					return;
				}

				_canEdit = value;
				RaisePropertyChanged("CanEdit");
			}
		}
		#endregion
		/// <summary>
		/// Null without a Manufacturer; otherwise default brands come first, then brands by name,
		/// each with edit and delete callbacks bound to this manufacturer's list.
		/// </summary>
		public SynchronizingCollection<BrandNameDataModel, BrandName> BrandNames => Manufacturer == null
			? null
			: new SynchronizingCollection<BrandNameDataModel, BrandName>(
				Manufacturer.BrandNames.OrderBy(x => !x.IsDefault).ThenBy(x => x.Name), x =>
				new BrandNameDataModel(x, item => EditItem(item),
					item => DeleteItem(item, Manufacturer.BrandNames)));

		/// <summary>
		/// Mirrors NewManufacturer: needs a parent, returns on cancel, otherwise adds, saves,
		/// selects and refreshes the list.
		/// </summary>
		private void NewBrandName()
		{
			if (Manufacturer == null)
			{
				return;
			}

			var desc = GetDescriptionOfType(typeof(BrandName));
			var entity = ViewModelLocator.Instance.AddNewEntity
				.CreateNew<BrandName>(desc, x => x.Name, ViewCore, 128);

			if (entity != null)
			{
				Manufacturer.BrandNames.Add(entity);
				_database.SaveChanges();
				BrandName = entity;
				RaisePropertyChanged(() => BrandNames);
			}
		}

		#region FurType

		public const string FurTypePropertyName = "FurType";

		private FurType _furType;

		[Required(ErrorMessage = "Требуется указать основной вид меха")]
		public FurType FurType
		{
			get
			{
				return _furType;
			}
			set
			{
				if (ReferenceEquals(_furType, value))
				{
					return;
				}

				_furType = value;
				// The alias list and its availability flag depend on the fur name, so both are
				// re-raised before the property itself.
				RaisePropertyChanged(() => FurTypeMainAliasList);
				RaisePropertyChanged(() => CanChooseMainAlias);
				RaisePropertyChanged(FurTypePropertyName);
				GenerateFullName();
			}
		}

		private string _furTypeMainAlias;
		public string FurTypeMainAlias
		{
			get { return _furTypeMainAlias; }
			set
			{
				if (_furTypeMainAlias == value)
				{
					return;
				}

				_furTypeMainAlias = value;
				RaisePropertyChanged("FurTypeMainAlias");
			}
		}

		/// <summary>
		/// Aliases are looked up by the fur's name in Gs1SourceData_f08_0201; with no FurType, null
		/// is passed. CanChooseMainAlias enumerates this list to count it.
		/// </summary>
		public IEnumerable<string> FurTypeMainAliasList => Gs1SourceData_f08_0201.GetFuresAliasList(FurType?.Name);

		public bool CanChooseMainAlias => FurTypeMainAliasList.Count() > 0;

		private SynchronizingCollection<FurTypeDataModel, FurType> _furTypes;

		public ICollection<FurTypeDataModel> FurTypes
		{
			get
			{
				if (_furTypes == null)
				{
					// The wrapping collection is created once and reused; each read then returns a
					// new array ordered by ID.
					_furTypes = new SynchronizingCollection<FurTypeDataModel, FurType>(_database.FurTypes,
						x => new FurTypeDataModel(x, item => EditItem(item), item => DeleteItem(item, _database.FurTypes)));
				}

				// When Gs1Template_f08_0201_OnlyReferences is on, only fur types flagged
				// IsGs1Template_f08_0201 are offered.
				return ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_OnlyReferences
					? _furTypes.Where(f => f.Item.IsGs1Template_f08_0201).OrderBy(x => x.Item.ID).ToArray()
					: _furTypes.OrderBy(x => x.Item.ID).ToArray();
			}
		}

		private SynchronizingCollection<FurTypeDataModel, FurType> _furTypesAnother;

		public ICollection<FurTypeDataModel> FurTypesAnother
		{
			get
			{
				// Same source and ordering as FurTypes but never filtered by the setting, so every
				// fur type is offered.
				return (_furTypesAnother
					?? (_furTypesAnother = new SynchronizingCollection<FurTypeDataModel, FurType>(_database.FurTypes,
						x => new FurTypeDataModel(x, item => EditItem(item), item => DeleteItem(item, _database.FurTypes)))))
						.OrderBy(x => x.Item.ID).ToArray();
			}
		}

		/// <summary>
		/// param names the slot to fill: "FurType" for the main fur, "FurType2" or "FurType3" for
		/// the extra ones; any other value saves the fur but selects nothing.
		/// </summary>
		private void NewFurType(string param)
		{
			var entity = ViewModelLocator.Instance.GetInstance<AddFurTypeViewModel>()
				.Create(ViewCore);

			if (entity == null)
			{
				return;
			}

			// If an equal fur type already exists, the stored instance is used instead, so no
			// duplicate is added and the selection refers to the database object.
			if (_database.FurTypes.Contains(entity))
			{
				entity = _database.FurTypes.ElementAt(_database.FurTypes.IndexOf(entity));
			}
			else
			{
				_database.FurTypes.Add(entity);
				_database.SaveChanges();
			}

			switch (param)
			{
				case FurTypePropertyName:
					FurType = entity;
					break;
				case "FurType2":
					SecondFurType = entity;
					break;
				case "FurType3":
					ThirdFurType = entity;
					break;
			}

			RaisePropertyChanged(() => FurTypes);
		}

		#endregion

		#region SecondFurTurn

		public const string SecondFurTypePropertyName = "SecondFurType";

		private FurType _secondFurType;

		public FurType SecondFurType
		{
			get
			{
				return _secondFurType;
			}
			set
			{
				if (ReferenceEquals(_secondFurType, value))
				{
					return;
				}

				_secondFurType = value;
				RaisePropertyChanged(() => FurTypeSecondAliasList);
				RaisePropertyChanged(() => CanChooseSecondAlias);
				RaisePropertyChanged(SecondFurTypePropertyName);
			}
		}

		private bool _secondFurTypeVisible;
		public bool SecondFurTypeVisible
		{
			get { return _secondFurTypeVisible; }
			set
			{
				if (_secondFurTypeVisible == value)
				{
					return;
				}

				_secondFurTypeVisible = value;
				// Re-raising the command lets bindings re-evaluate it now that one more slot is
				// shown.
				RaisePropertyChanged(() => AddOneMoreFurTypeCommand);
				RaisePropertyChanged(() => SecondFurTypeVisible);
				RaisePropertyChanged(() => SecondFurTypeVisible);
			}
		}

		private string _furTypeSecondAlias;
		public string FurTypeSecondAlias
		{
			get { return _furTypeSecondAlias; }
			set
			{
				if (_furTypeSecondAlias == value)
				{
					return;
				}

				_furTypeSecondAlias = value;
				RaisePropertyChanged("FurTypeSecondAlias");
			}
		}

		public IEnumerable<string> FurTypeSecondAliasList => Gs1SourceData_f08_0201.GetFuresAliasList(SecondFurType?.Name);

		public bool CanChooseSecondAlias => FurTypeSecondAliasList.Count() > 0;

		#endregion
		#region ThirdFurType

		public const string ThirdFurTypePropertyName = "ThirdFurType";

		private FurType _thirdFurType;

		public FurType ThirdFurType
		{
			get
			{
				return _thirdFurType;
			}
			set
			{
				if (ReferenceEquals(_thirdFurType, value))
				{
					return;
				}
				_thirdFurType = value;
				RaisePropertyChanged(() => FurTypeThirdAliasList);
				RaisePropertyChanged(() => CanChooseThirdAlias);
				RaisePropertyChanged(ThirdFurTypePropertyName);
			}
		}

		private bool _thirdFurTypeVisible;
		public bool ThirdFurTypeVisible
		{
			get { return _thirdFurTypeVisible; }
			set
			{
				if (_thirdFurTypeVisible == value)
				{
					return;
				}

				_thirdFurTypeVisible = value;
				RaisePropertyChanged(() => AddOneMoreFurTypeCommand);
				RaisePropertyChanged(() => ThirdFurTypeVisible);
				RaisePropertyChanged(() => ThirdFurTypeVisible);
			}
		}

		private string _furTypeThirdAlias;
		public string FurTypeThirdAlias
		{
			get { return _furTypeThirdAlias; }
			set
			{
				if (_furTypeThirdAlias == value)
				{
					return;
				}

				_furTypeThirdAlias = value;
				RaisePropertyChanged("FurTypeThirdAlias");
			}
		}

		public IEnumerable<string> FurTypeThirdAliasList => Gs1SourceData_f08_0201.GetFuresAliasList(ThirdFurType?.Name);

		public bool CanChooseThirdAlias => FurTypeThirdAliasList.Count() > 0;

		#endregion

		public const string SexPropertyName = "Sex";
		/// <summary>
		/// A new template starts with Sex.UNKNOWN rather than an unset value.
		/// </summary>
		private Sex _sex = Sex.UNKNOWN;
		public Sex Sex
		{
			get
			{
				return _sex;
			}
			set
			{
				if (_sex == value)
				{
					return;
				}

				_sex = value;
				RaisePropertyChanged(SexPropertyName);
				GenerateFullName();
			}
		}

		#region Declaration

		public const string DeclarationPropertyName = "Declaration";

		private Declaration _declaration;

		[Required(ErrorMessage = "Требуется выбрать декларацию")]
		public Declaration Declaration
		{
			get
			{
				return _declaration;
			}
			set
			{
				if (ReferenceEquals(_declaration, value))
				{
					return;
				}

				_declaration = value;
				RaisePropertyChanged(DeclarationPropertyName);
			}
		}

		/// <summary>
		/// Declarations whose names equal either of these constants are left out of the list, so
		/// they can't be picked, edited or deleted here.
		/// </summary>
		private static string ABSENT_FROM_PERSONA = "ОТСУТСТВУЕТ, ПОЛУЧЕНО ОТ ФИЗИЧЕСКОГО ЛИЦА";
		private static string ABSENT_GET_BEFORE = "ОТСУТСТВУЕТ, ТОВАР ПОЛУЧЕН ДО ВВЕДЕНИЯ ОБЯЗАТЕЛЬНОГО ДЕКЛАРИРОВАНИЯ";
		
		/// <summary>
		/// Rebuilt on each read, defaults first, then by name; deletion goes through
		/// DeleteDeclaration instead of the shared DeleteItem.
		/// </summary>
		public SynchronizingCollection<DeclarationDataModel, Declaration> Declarations => new SynchronizingCollection<DeclarationDataModel, Declaration>(
			_database.Declarations
			.Where(x => x.Name != ABSENT_FROM_PERSONA && x.Name != ABSENT_GET_BEFORE)
			.OrderBy(x => !x.IsDefault).ThenBy(x => x.Name),
			x =>
				new DeclarationDataModel(x, item => EditItem(item), DeleteDeclaration));

		private void DeleteDeclaration(Declaration item)
		{
			if (item != null)
			{
				// A declaration that any template refers to is kept and a warning is shown
				// instead.
				if (_database.DressModelTemplates.Any(temp => temp.Declaration == item))
				{
					_messageService.ShowWarning("Удаление " + item.Name + " невозможно.", $"Эта декларация указана в моделях.");
					return;
				}

				DeleteItem(item, _database.Declarations);
			}
		}

		private void NewDeclaration()
		{
			var desc = GetDescriptionOfType(typeof(FurType));
			// DeclarationView.CreateNew returns null on cancel; a created declaration is added,
			// saved, selected and the list is re-raised.
			var entity = DeclarationView.CreateNew();

			if (entity != null)
			{
				_database.Declarations.Add(entity);
				_database.SaveChanges();
				Declaration = entity;
				RaisePropertyChanged(() => Declarations);
			}
		}

		#endregion

		public const string FullNamePropertyName = "FullName";

		private string _fullName = "";

		public string FullName
		{
			get
			{
				return _fullName;
			}
			set
			{
				if (_fullName == value)
				{
					return;
				}

				_fullName = value;
				RaisePropertyChanged(FullNamePropertyName);
			}
		}

		public void GenerateFullName()
		{
			// The whole view model is passed in, so the name is built from its current selections.
			FullName = ModelsHelper.GenerateLongName(this);
		}

		private bool _isValid;

		public bool IsValid
		{
			get
			{
				return _isValid;
			}

			set
			{
				if (_isValid == value)
				{
					return;
				}

				_isValid = value;
				RaisePropertyChanged("IsValid");
			}
		}

		/// <summary>
		/// True both with no template loaded and with a template object that has not been stored
		/// yet (ID 0).
		/// </summary>
		public bool IsNew => _editModel == null || _editModel.ID == 0;

		private RelayCommand<string> _addNewFromComboBoxCommand;
		/// <summary>
		/// Forwards to AddNewCommand, so both bindings create entries the same way.
		/// </summary>
		public RelayCommand<string> AddNewFromComboBoxCommand =>
			_addNewFromComboBoxCommand ?? (_addNewFromComboBoxCommand = new RelayCommand<string>((addType) =>
			{
				AddNewCommand.Execute(addType);
			}));

		private RelayCommand<string> _addNewCommand;

		public RelayCommand<string> AddNewCommand => _addNewCommand ??
													 (_addNewCommand = new RelayCommand<string>((entityType) =>
									 {
										 // The property-name constants double as command
										 // parameters; an unknown string does nothing.
										 switch (entityType)
										 {
											 case LabelNamePropertyName:
												 NewLabelName();
												 break;
											 case ManufacturerPropertyName:
												 NewManufacturer();
												 break;
											 case BrandNamePropertyName:
												 NewBrandName();
												 break;
											 case FurTypePropertyName:
											 case "FurType2":
											 case "FurType3":
												 NewFurType(entityType);
												 break;
											 case DeclarationPropertyName:
												 NewDeclaration();
												 break;
										 }
									 }));

		private RelayCommand _addOneMoreFurTypeCommand;
		/// <summary>
		/// The first use reveals the second fur slot, the next reveals the third; once both are
		/// shown it does nothing.
		/// </summary>
		public RelayCommand AddOneMoreFurTypeCommand =>
			_addOneMoreFurTypeCommand ??
			(_addOneMoreFurTypeCommand = new RelayCommand(() =>
			{
				if (!SecondFurTypeVisible)
					SecondFurTypeVisible = true;
				else if (!ThirdFurTypeVisible)
					ThirdFurTypeVisible = true;
			}));

		private RelayCommand<byte> _hideOtherFurTypeCommand;
		/// <summary>
		/// A parameter of 2 or 3 clears and hides that slot, so Save will not add it to OtherFurs;
		/// other values are ignored.
		/// </summary>
		public RelayCommand<byte> HideOtherFurTypeCommand =>
			_hideOtherFurTypeCommand ??
				(_hideOtherFurTypeCommand = new RelayCommand<byte>((indexer) =>
				{
					if (indexer == 2)
					{
						SecondFurType = null;
						SecondFurTypeVisible = false;
					}
					else if (indexer == 3)
					{
						ThirdFurType = null;
						ThirdFurTypeVisible = false;
					}
				}));

		public string GetDescriptionOfType(object obj)
		{
			return GetDescriptionOfType(obj.GetType());
		}

		public string GetDescriptionOfType(Type type)
		{
			// Inherited attributes are included (true); the first Description found wins, and null
			// is returned when there is none.
			var desc =
				type.GetCustomAttributes(true).OfType<DescriptionAttribute>().FirstOrDefault();
			if (desc != null)
			{
				return desc.Description;
			}

			return null;
		}

		public void Edit(DressModelTemplate DressModelTemplate)
		{
			_editModel = DressModelTemplate;
			// Locked templates become read-only unless AdminMode is set; Save then only writes
			// alias changes.
			CanEdit = !DressModelTemplate.IsLocked || ConfigBase<KIZSettings>.Instance.AdminMode;
			ModelName = DressModelTemplate.ModelName;
			// Country is set before Manufacturer, and Manufacturer before BrandName, so each
			// dependent list is built for the right parent.
			Country = DressModelTemplate.Country;
			Manufacturer = DressModelTemplate.Manufacturer;
			BrandName = DressModelTemplate.BrandName;
			CollarType = DressModelTemplate.CollarType;
			Declaration = DressModelTemplate.Declaration;
			FullName = DressModelTemplate.FullName;
			FurType = DressModelTemplate.MainFur;
			FurTypeMainAlias = DressModelTemplate.MainFurAlias;
			HasHood = DressModelTemplate.HasHood;
			LabelName = DressModelTemplate.LabelName;
			SleeveType = DressModelTemplate.SleeveType;
			Sex = DressModelTemplate.Sex;

			// The first other fur fills the second slot and the second fills the third; any beyond
			// two are not shown. With one other fur, the second slot is visible and the third is
			// cleared and hidden.
			var otherFurCount = DressModelTemplate.OtherFurs.Count;

			if (otherFurCount >= 1)
			{
				SecondFurType = DressModelTemplate.OtherFurs.ElementAt(0);
				SecondFurTypeVisible = true;
			}
			else
			{
				SecondFurType = null;
				SecondFurTypeVisible = false;
			}

			if (otherFurCount >= 2)
			{
				ThirdFurType = DressModelTemplate.OtherFurs.ElementAt(1);
				ThirdFurTypeVisible = true;
			}
			else
			{
				ThirdFurType = null;
				ThirdFurTypeVisible = false;
			}

			FurTypeSecondAlias = DressModelTemplate.SecondFurAlias;
			FurTypeThirdAlias = DressModelTemplate.ThirdFurAlias;
			PathToMainImage = DressModelTemplate.MainImagePath;
			// The setters above rebuild FullName, so the stored full name is assigned again last
			// and wins over the generated one.
			FullName = DressModelTemplate.FullName;

			var items = new List<Remain>();

			// Only instances that pass GetFilteredDressModelInstans contribute; each one scans
			// Remains for entries that refer to that exact instance.
			foreach (var item in GetFilteredDressModelInstans(DressModelTemplate))
			{
				var itemR = _database.Remains
					.Where(x => ReferenceEquals(x.DressModel, item));
				items.AddRange(itemR);
			}

			// Each remain row gets GetGtinForModel and RemainsWasChanged as callbacks, so changes
			// in a row refresh the Remains binding.
			_remains = new SynchronizingCollection<RemainsDataModel, Remain>(
				items, r => new RemainsDataModel(r, _database, GetGtinForModel, RemainsWasChanged));

			RemainsWasChanged();
		}
		System.Waf.Applications.SynchronizingCollection<Alnotor.RFID.KIZ.WPF.DataModels.RemainsDataModel, Alnotor.RFID.KIZ.DB.Remain> _remains;
		private void RemainsWasChanged()
		{
			RaisePropertyChanged(() => Remains);
		}

		private void GetGtinForModel(DressModel dressModel)
		{
			// Opens the online GTIN dialog only for a model that has no GTIN, passing it as a
			// single-element array, and refreshes Remains afterwards.
			if (dressModel != null && dressModel.GTIN == null)
			{
				ViewModelLocator.Instance.GetInstance<ProcessGtinOnlineViewModel>()
					.ShowDialog(new[] { dressModel }, true, true);
				RemainsWasChanged();
			}
		}

		public ICollection<RemainsDataModel> Remains => _remains;

		/// <summary>
		/// This overload opens the dialog for a new template. It returns the template stored by a
		/// successful Save, otherwise _editModel.
		/// </summary>
		internal DressModelTemplate ShowDialog(object owner, Action<DressModelTemplate> selectAfter)
		{
			_selectAfter = selectAfter;
			IsDialog = true;
			// Cleared before showing so that a template left from an earlier Save is not returned.
			_savedModel = null;
			((IDialogView)ViewCore).ShowDialog(owner);
			return _savedModel ?? _editModel;
		}

		internal void ShowDialog(object view, DressModelTemplate dressModelTemplate, Action<DressModelTemplate> selectAfter = null)
		{
			_selectAfter = selectAfter;
			IsDialog = true;
			// Loads the template before the view is shown, so the dialog opens with its values and
			// lock state.
			Edit(dressModelTemplate);
			((IDialogView)ViewCore).ShowDialog(view);
		}

		private bool _isDialog;

		public bool IsDialog
		{
			get
			{
				return _isDialog;
			}

			set
			{
				if (_isDialog == value)
				{
					return;
				}

				_isDialog = value;
				RaisePropertyChanged("IsDialog");
			}
		}

		private static IEnumerable<DressModel> GetFilteredDressModelInstans(DressModelTemplate dmt)
		{
			// Returns an empty list for a null template or null instance collection; it skips null
			// instances, and hidden ones unless ShowHided is set.
			IEnumerable<DressModel> result = new List<DressModel>();
			if (dmt != null && dmt.DressModelInstants != null)
			{
				result = dmt.DressModelInstants.Where(dm => dm != null && (ConfigBase<KIZSettings>.Instance.ShowHided || dm.IsHide == false));
			}

			return result;
		}

		private void addNewToDB()
		{
			try
			{
				// If Add throws LicenseException, _editModel becomes null, and Save then finds it
				// null and returns false.
				_database.DressModelTemplates.Add(_editModel);
			}
			catch (LicenseException)
			{
				_editModel = null;
			}
		}

		public bool Save()
		{
			// Read-only path: an alias is written only when it is non-empty and differs, so
			// clearing an alias in the dialog leaves the stored one. The database is saved only
			// when something changed, and the result is true.
			if (!CanEdit)
			{
				bool haveChanges = false;
				if (!string.IsNullOrEmpty(_furTypeMainAlias) &&
					_editModel.MainFurAlias != _furTypeMainAlias)
				{
					_editModel.MainFurAlias = _furTypeMainAlias;
					haveChanges = true;
				}
				if (!string.IsNullOrEmpty(_furTypeSecondAlias) &&
					_editModel.SecondFurAlias != _furTypeSecondAlias)
				{
					_editModel.SecondFurAlias = this._furTypeSecondAlias;
					haveChanges = true;
				}
				if (!string.IsNullOrEmpty(_furTypeThirdAlias) &&
					_editModel.ThirdFurAlias != this._furTypeThirdAlias)
				{
					_editModel.ThirdFurAlias = _furTypeThirdAlias;
					haveChanges = true;
				}
				if (haveChanges)
					this._database.SaveChanges();
                return true;
			}

			// A hidden template matching the entered values is offered for recovery first; if it
			// is recovered, nothing else is saved.
			if (TryRecover())
				return true;

            // Names are compared after Trim, ToUpperInvariant and TrimSpaces, so "coat" and " COAT
            // " count as the same; the template being edited is excluded by ID.
            List<DressModelTemplate> allSameModels = this._database.DressModelTemplates.Where(x =>
				DB.Helpers.StringExtensions.TrimSpaces((x.ModelName ?? "").Trim().ToUpperInvariant()) ==
				DB.Helpers.StringExtensions.TrimSpaces((ModelName ?? "").Trim().ToUpperInvariant())
			&& x.ID != _editModel?.ID
			).ToList();
			// On duplicates the user must confirm; answering no stops the save with false.
			if (allSameModels.Any() &&
				!ViewModelLocator.Instance.Get<IMessageService>().ShowYesNoQuestion(ViewCore, "Модель с таким названием/артикулом уже существует. Добавление второй такой модели может привести к путаннице и неверному задвоению данных! Все равно продолжить ? "))
				return false;

			// No loaded template means a new object is created and added; a loaded one with ID 0
			// is added as well.
			if (_editModel == null)
			{
				_editModel = new DressModelTemplate();
				addNewToDB();
			}
			else
			{
				if (_editModel.ID == 0)
				{
					addNewToDB();
				}
				else if (HasModelStateHelper.HasModelWithGTIN(_editModel) == HasModelState.YesWithGTIN)
				{
					try
					{
						ViewModelLocator.Instance.Get<IMessageService>().ShowWarning(ViewCore, "У данной модели существуют изделия с GTIN! Продолжение невозможно!");
						return true;
					}
					finally
					{
						_editModel.IsLocked = true;
						_database.SaveChanges();
					}
				}
			}

			// Null here only when addNewToDB caught a LicenseException.
			if (_editModel != null)
			{
				_editModel.ModelName = ModelName;
				_editModel.Country = Country;
				_editModel.Manufacturer = Manufacturer;
				_editModel.BrandName = BrandName;
				_editModel.CollarType = CollarType;
				_editModel.Declaration = Declaration;
				_editModel.FullName = FullName;
				_editModel.MainFur = FurType;
				_editModel.MainFurAlias = FurTypeMainAlias;
				_editModel.HasHood = HasHood;
				_editModel.LabelName = LabelName;
				_editModel.SleeveType = SleeveType;
				_editModel.Sex = Sex;
				_editModel.FullName = FullName;
				// OtherFurs is rebuilt from the visible slots in order, so cleared slots drop out
				// and at most two other furs are stored.
				_editModel.OtherFurs.Clear();
				if (SecondFurType != null)
					_editModel.OtherFurs.Add(SecondFurType);
				if (ThirdFurType != null)
					_editModel.OtherFurs.Add(ThirdFurType);
				_editModel.SecondFurAlias = FurTypeSecondAlias;
				_editModel.ThirdFurAlias = FurTypeThirdAlias;

				if (!string.IsNullOrEmpty(PathToMainImage))
				{
					// Only an existing file is copied: it gets a new GUID name with the same
					// extension, is resized into the application's images folder, and only that
					// file name is stored in the Image record.
					if (File.Exists(PathToMainImage))
					{
						var fileName = Guid.NewGuid() + Path.GetExtension(PathToMainImage);
						var destName = Path.Combine(SingletonBase<KIZApp>.Instance.ImagesFolder, fileName);

						var image = new Image { FileName = fileName };
						ImageHelper.ResizeAndCopyImage(PathToMainImage, destName);

						_editModel.AddImage(image);
					}
				}
				if (_editModel.DressModelInstants != null)
				{
					// Each instance is refreshed from the template so dress models made from it
					// follow the changes.
					foreach (var dmInstant in _editModel.DressModelInstants)
						dmInstant.UpdateFromDressModelTemplate(_editModel);
				}

				_database.SaveChanges();
				// The callback gets the template before it is moved to _savedModel; clearing
				// _editModel makes the next use of this view model start as new.
				_selectAfter?.Invoke(_editModel);
                _savedModel = _editModel;
                _editModel = null;
				return true;
			}
			return false;
		}

		private bool TryRecover()
		{
			// Looks for an existing template by model name and the names of brand, label and main
			// fur, any of which may be null.
			var model = ModelsHelper.SearchDressModelTemplate(_database, ModelName, BrandName?.Name, LabelName?.Name, FurType?.Name);
			// Only a hidden match is offered; a visible one is left to the duplicate-name check in
			// Save.
			if (model != null && model.IsHide)
			{
				if (_messageService.ShowYesNoQuestion("Аналогичный шаблон существовал ранее, но был удалён. Восстановить?"))
				{
					// Recovery goes through the template manager, and the recovered template is
					// passed to _selectAfter in place of a new one.
					ViewModelLocator.Instance.Get<IDatabaseManagerFactory>().DressModelTemplateManager.RecoverTemplate(model);
					_selectAfter?.Invoke(model);
					return true;
				}
			}

			return false;
		}

		public void ShowTrainDialog()
		{
			// Both methods hand this view to IShowContentService, one as a dialog and the other as
			// the main content.
			_showContentService.ShowDialog(ViewCore);
		}

		public void ShowTrainMain()
		{
			_showContentService.ShowAsMain(ViewCore);
		}
	}
}
