/*
 * Main shell view contract covering show and close. It has two operations taking a
 * SoftwareVersionDescription: one displays its description, and the other performs the update.
 */
using System.Waf.Applications;
using System.Windows;
using Alnotor.Infrastructure.CheckUpdate;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View
{
    public interface IShellView : IView
    {
        void Show();
        void Close();
        void ShowDescription(SoftwareVersionDescription newVersionInfo);
        void DoUpdate(SoftwareVersionDescription newVersionInfo);
    }
}
