/*
 * Shows the stored organizations, filtered by a view mode, and lets the user add or edit one or
 * pull applicants from the marking web service. List is rebuilt from the database on every read,
 * so raising a change for List is how the view is told to re-query. This happens after the mode
 * changes, after the add dialog and after a sync. The sync runs inside the waiting service: it
 * loads the remote applicants, matches them to stored organizations by GLN, creates entries only
 * for unknown GLNs, stores them in one batch, saves and then refreshes List.
 */
namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Input;
	using Alnotor.RFID.KIZ.DB;
	using Alnotor.RFID.KIZ.IO;
	using Alnotor.RFID.KIZ.WPF.DataModels;
	using Alnotor.RFID.KIZ.WPF.Services;
	using Alnotor.RFID.KIZ.WPF.View.Abstract;
	using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
	using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
	using GalaSoft.MvvmLight.Command;

	public class OrganizationListViewModel : ViewModelBase<IOrganizationListView>
	{
		private string searchText;
		/// <summary>
		/// Drives the filter in GetList, so its setter also raises a change for List.
		/// </summary>
		private ContractorViewMode contractorViewMode;
		private ICommand addCommand;
		private ICommand editCommand;
		private ICommand updateFromMarkingCommand;

		public OrganizationListViewModel(IOrganizationListView view)
			: base(view)
		{
			// Commands are created once here; their setters are private, so bindings keep these
			// instances.
			this.AddCommand = new RelayCommand(this.AddExecute);
			this.EditCommand = new RelayCommand<OrganizationDataModel>(this.EditExecute);
			this.UpdateFromMarkingCommand = new RelayCommand(this.UpdateFromMarkingExecute);
		}

		public string SearchText
		{
			get => this.searchText;

			set
			{
				if (string.Equals(this.searchText, value, StringComparison.Ordinal))
				{
					return;
				}

				this.searchText = value;
				this.RaisePropertyChanged(nameof(this.SearchText));
			}
		}

		/// <summary>
		/// Not cached: each read runs a new query and wraps every row in a new data model.
		/// </summary>
		public IEnumerable<OrganizationDataModel> List => this.GetList();

		public ContractorViewMode ContractorViewMode
		{
			get => this.contractorViewMode;

			set
			{
				if (this.contractorViewMode == value)
				{
					return;
				}

				this.contractorViewMode = value;
				this.RaisePropertyChanged(nameof(this.List));
				this.RaisePropertyChanged(nameof(this.ContractorViewMode));
			}
		}

		public ICommand AddCommand
		{
			get => this.addCommand;
			private set
			{
				if (this.addCommand != value)
				{
					this.addCommand = value;
					this.RaisePropertyChanged(nameof(this.AddCommand));
				}
			}
		}

		public ICommand EditCommand
		{
			get => this.editCommand;
			private set
			{
				if (this.editCommand != value)
				{
					this.editCommand = value;
					this.RaisePropertyChanged(nameof(this.EditCommand));
				}
			}
		}

		public ICommand UpdateFromMarkingCommand
		{
			get => this.updateFromMarkingCommand;
			private set
			{
				if (this.updateFromMarkingCommand != value)
				{
					this.updateFromMarkingCommand = value;
					this.RaisePropertyChanged(nameof(this.UpdateFromMarkingCommand));
				}
			}
		}

		private void UpdateFromMarkingExecute()
		{
			var db = ViewModelLocator.Instance.GetInstance<IDatabase>();
			var ordsEnumerable = db.Organizations;

			// Keys on GLN; when two stored organizations share a GLN, the first one is kept.
			var organizationsDictionary = db.Organizations.GroupBy(x => x.GLN).ToDictionary(g => g.Key, g => g.First());
			var newOrganizations = new List<Organization>();

			ViewModelLocator.Instance.GetInstance<IWaitingService>().Run(
				"Синхронизация с ГИСМ",
				"Выполняется синхронизация с ГИСМ, пожалуйста подождите...",
				ws =>
			{
				try
				{
					var certificateThumbprint = Core.ConfigBase<KIZSettings>.Instance.MarkingCertificateThumbprint;
					// The thumbprint is passed by ref, so the service may change this local copy;
					// nothing here writes it back to the settings.
					var organizationsFromGism = ViewModelLocator.Instance.GetInstance<IMarkingWebInteractionService>().LoadAllApplicants(ref certificateThumbprint, Core.SingletonBase<KIZApp>.Instance.Log, ws.SetPercent);

					ws.Message = "Выполняется обновление базы данных, пожалуйста подождите...";

					var currentIndex = 0;
					Organization organization = null;

					foreach (var organizationFromGism in organizationsFromGism)
					{
						// The index is read before it is incremented, so with 4 applicants the
						// reported percentages are 0, 25, 50 and 75. The double cast avoids
						// integer division, and an empty result never enters the loop.
						ws.SetPercent((double)currentIndex++ / organizationsFromGism.Count * 100);

						var gln = organizationFromGism.GLN;
						// On a miss TryGetValue resets organization to null, so a match from the
						// previous iteration is not reused.
						organizationsDictionary.TryGetValue(gln, out organization);

						if (organization == null)
						{
							organization = ApplicantsFactory.Create(organizationFromGism);
							newOrganizations.Add(organization);
							// Recording the new entry by GLN means a GLN repeated in the remote
							// data yields only one new organization.
							organizationsDictionary[gln] = organization;
						}
					}

					if (newOrganizations.Any())
					{
						db.Do(c => { c.Organizations.AddRange(newOrganizations); }, true);
					}

					// Runs even when nothing new was found.
					db.SaveChanges();
					this.RaisePropertyChanged(() => this.List);
				}
				catch (Exception ex)
				{
					ViewModelLocator.Instance.GetInstance<INotificationService>().AddNotify(
						"Ошибка при синхронизации контрагентов с ГИСМ",
						"Ошибка при получении контрагентов, подробнее: " + ex.GetLastMessage(),
						NotifyLevel.Error);
				}
			},
				true);
		}

		private void AddExecute()
		{
			var viewModel = ViewModelLocator.Instance.GetInstance<OrganizationViewModel>();
			viewModel.ShowDialog(this.ViewCore, new OrganizationDataModel());
			// Re-query so an organization saved in the dialog appears; EditExecute does not
			// re-raise List.
			this.RaisePropertyChanged(() => this.List);
		}

		private void EditExecute(OrganizationDataModel obj)
		{
			var viewModel = ViewModelLocator.Instance.GetInstance<OrganizationViewModel>();
			viewModel.ShowDialog(this.ViewCore, obj);
		}

		private IEnumerable<OrganizationDataModel> GetList()
		{
			var models = ViewModelLocator.Instance.GetInstance<IDatabase>().Organizations;
			// FAVORITE and FROMMARKING filter on their flags; any other mode shows all
			// organizations.
			switch (this.ContractorViewMode)
			{
				case ContractorViewMode.FAVORITE:
					return models.Where(x => x.Favorite).Select(x => new OrganizationDataModel(x));
				case ContractorViewMode.FROMMARKING:
					return models.Where(x => x.IsFromExternalSource).Select(x => new OrganizationDataModel(x));
				default:
					return models.Select(x => new OrganizationDataModel(x));
			}
		}
	}
}
