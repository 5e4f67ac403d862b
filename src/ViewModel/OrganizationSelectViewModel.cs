/*
 * Lets the user pick an organization from the database or create a new one. Items reads the
 * organizations from the database on each get. Select works on SelectedOrg, and SelectCommand
 * works on the organization passed as its parameter. Both go through SelectOrg, which stores the
 * choice, sets DialogResult to true and closes the view. Add opens the organization editor on a
 * new data model and then re-raises Items so the bound list reads the data again. ShowDialog gives
 * ShowAsDialogWindow a callback that resets SelectedOrg to null.
 */
namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Waf.Applications;
    using System.Windows.Input;

    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.WPF.DataModels;
    using Alnotor.RFID.KIZ.WPF.Managers;
    using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
    using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;

    using GalaSoft.MvvmLight.Command;

    public class OrganizationSelectViewModel : DialogViewModel<IOrganizationSelectView>
    {
        public OrganizationSelectViewModel(
            IOrganizationSelectView view, 
            IDatabaseManagerFactory manager)
            : base(view)
        {
            _manager = manager;
            // The lambda reads SelectedOrg when the command runs, not when it is created.
            Select = new RelayCommand(() => SelectOrg(SelectedOrg));
            Add = new RelayCommand(OnAddCommand);
            // Selects the organization given as the command parameter, whatever SelectedOrg
            // currently holds.
            SelectCommand = new RelayCommand<Organization>(SelectOrg);
        }

        public ICommand SelectCommand
        {
            get
            {
                return this._selectCommand;
            }

            private set
            {
                if (object.Equals(this._selectCommand, value))
                {
                    return;
                }

                this._selectCommand = value;
                this.RaisePropertyChanged("SelectCommand");
            }
        }

        public ICommand Select
        {
            get
            {
                return this._select;
            }

            private set
            {
                if (object.Equals(this._select, value))
                {
                    return;
                }

                this._select = value;
                this.RaisePropertyChanged("Select");
            }
        }

        public ICommand Add
        {
            get
            {
                return this._add;
            }

            private set
            {
                if (object.Equals(this._add, value))
                {
                    return;
                }

                this._add = value;
                this.RaisePropertyChanged("Add");
            }
        }

        public string SearchString
        {
            get
            {
                return this._searchString;
            }

            set
            {
                if (object.Equals(this._searchString, value))
                {
                    return;
                }

                this._searchString = value;
                this.RaisePropertyChanged("SearchString");
            }
        }

        public Organization SelectedOrg
        {
            get
            {
                return this._selectedOrg;
            }

            set
            {
                // Compared by reference, so an equal but separate Organization instance still
                // counts as a change.
                if (object.ReferenceEquals(this._selectedOrg, value))
                {
                    return;
                }

                this._selectedOrg = value;
                this.RaisePropertyChanged("SelectedOrg");
            }
        }

        /// <summary>
        /// Not cached: every get asks the database manager again. That is why raising a change for
        /// Items is enough to refresh the list.
        /// </summary>
        public IEnumerable<Organization> Items
        {
            get
            {
                return this._manager.Database.Organizations;
            }
        }

        public void ShowDialog(IView owner)
        {
            this.ShowAsDialogWindow(owner, null, () => { this.SelectedOrg = null; });
        }

        /// <summary>
        /// Items is re-raised after the editor's ShowDialog call returns, whatever the editor did.
        /// </summary>
        private void OnAddCommand()
        {
            var viewModel = ViewModelLocator.Instance.GetInstance<OrganizationViewModel>();
            viewModel.ShowDialog(this.ViewCore, new OrganizationDataModel());

            RaisePropertyChanged(() => this.Items);
        }

        /// <summary>
        /// A null organization does nothing and leaves the dialog open. Otherwise DialogResult is
        /// set before Close, so the caller sees a confirmed choice.
        /// </summary>
        private void SelectOrg(Organization org)
        {
            if (null == org)
            {
                return;
            }

            this.SelectedOrg = org;
            this.DialogResult = true;
            ViewCore.Close();
        }

        private readonly IDatabaseManagerFactory _manager;

        #region Commands

        private ICommand _selectCommand;

        private ICommand _select;

        private ICommand _add;

        #endregion

        /// <summary>
        /// Search entity string
        /// </summary>
        private string _searchString;

        /// <summary>
        /// Selected organization
        /// </summary>
        private Organization _selectedOrg;
    }
}
