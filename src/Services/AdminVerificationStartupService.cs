/*
 * Runs once the main window has loaded. It takes action only when admin mode is on in the settings
 * and the current time is earlier than the verification service's TimeStamp. If verifying the
 * configured GLN and admin password then fails, it passes an admin verification view model that
 * carries that TimeStamp to SettingsViewModel.SetAdminMode. It then saves the settings.
 */
using Alnotor.Core;
using Alnotor.Core.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using System;
using System.ComponentModel.Composition;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    /// <summary>
    /// Переход в режим администрирования при запуске, если это действительно
    /// </summary>
    public class AdminVerificationStartupService : IStartupAfterMainWindowLoaded
    {

        public void Run()
        {
            var verificationService = ViewModelLocator.Instance.GetInstance<VerificationService>();
            //Activation
            if (ConfigBase<KIZSettings>.Instance.AdminMode)
            {
                // Once the current time reaches TimeStamp, nothing further is checked or changed.
                if (DateTime.Now < verificationService.TimeStamp)
                {
                    if (!verificationService.Verify(ConfigBase<KIZSettings>.Instance.GLN, ConfigBase<KIZSettings>.Instance.AdminModePassword))
                    {
                        var adminViewModel = ViewModelLocator.Instance.GetInstance<AdminVerificationForCurrentAdminViewModel>();
                        adminViewModel.TimeStamp = verificationService.TimeStamp;

                        var settingsViewModel = ViewModelLocator.Instance.GetInstance<SettingsViewModel>();
                        settingsViewModel.SetAdminMode(adminViewModel);

                        // The save runs only on the failed-verification path, after SetAdminMode.
                        ConfigBase<KIZSettings>.Instance.Save();
                    }
                }
            }
        }
    }
}
