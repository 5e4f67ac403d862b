/*
 * Edits an OrganizationDataModel in a dialog and saves it through the IDatabase resolved from
 * ViewModelLocator. ShowDialog sets EditObject and shows the view. SaveCommand applies the model's
 * changes, adds its inner object to Organizations when it is new, saves the database and closes
 * the view. After the dialog returns, EditObject is refreshed whether or not it was saved.
 */
using System.Windows.Input;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
  public class OrganizationViewModel : DialogViewModel<IOrganizationView>
  {
    #region Fields

    private ICommand saveCommand;
    private OrganizationDataModel editObject;
    private bool isValid;
    #endregion

    public ICommand SaveCommand
    {
      get { return saveCommand; }
      private set
      {
        if (saveCommand == value)
          return;
        saveCommand = value;
        RaisePropertyChanged(() => SaveCommand);
      }
    }

    public OrganizationDataModel EditObject
    {
      get { return editObject; }
      private set
      {
        if (editObject == value)
          return;
        editObject = value;
        RaisePropertyChanged(() => EditObject);
      }
    }

    public bool IsValid
    {
      get { return isValid; }
      set
      {
        if (isValid == value)
          return;
        isValid = value;
        RaisePropertyChanged(() => IsValid);
      }
    }

    public OrganizationViewModel(IOrganizationView view) : base(view)
    {
      this.SaveCommand = new RelayCommand(this.SaveExecute);
    }

    private void SaveExecute()
    {
      // ApplyChanges runs first, so whatever it writes into the inner object is included in the
      // add and the SaveChanges call below.
      EditObject.ApplyChanges();
      if (EditObject.IsNew)
      {
        ViewModelLocator.Instance.GetInstance<IDatabase>().Organizations.Add(EditObject.InnerObject);
      }
      ViewModelLocator.Instance.GetInstance<IDatabase>().SaveChanges();
      ViewCore.Close();
    }

    public void ShowDialog(object viewCore, OrganizationDataModel organizationDataModel)
    {
      EditObject = organizationDataModel;
      ViewCore.ShowDialog(viewCore);
      EditObject?.Refresh();
    }
  }
}
