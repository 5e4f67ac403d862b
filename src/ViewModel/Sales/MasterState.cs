/*
 * Master states: Main, two steps and Edit, with underlying values 0 to 3.
 */
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Sales
{
    public enum MasterState
    {
        Main,
        Step1,
        Step2,
        Edit
    }
}
