using System.Windows.Input;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    /// <summary>
    /// The start screen: the frequent screens (through the menu's commands) and the loading of
    /// every model the company already has in GS1.
    /// </summary>
    public class StartScreenViewModel : ViewModelBase<IStartScreen>
    {
        public StartScreenViewModel(IStartScreen view)
            : base(view)
        {
            GetAllModelsFromGS1Command = new RelayCommand(GetAllModelsFromGS1);
        }

        public MenuViewModel Menu => GetInstance<MenuViewModel>();

        /// <summary>
        /// Получить все модели, для которых уже выписан GTIN.
        /// </summary>
        public ICommand GetAllModelsFromGS1Command { get; }

        public void GetAllModelsFromGS1()
        {
            GetInstance<ProcessGtinOnlineViewModel>().GetAllModelsFromGS1(KIZSettings.Instance.GLN, KIZSettings.Instance.GS1Password);
        }
    }
}
