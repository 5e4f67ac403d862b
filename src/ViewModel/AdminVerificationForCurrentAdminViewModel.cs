/*
 * A variant of the admin verification dialog whose header names the date from which admin mode
 * needs a password. It shows the user-mode button and relabels the cancel button, while the
 * commands and Result values come unchanged from the base class. Callers set TimeStamp to fill in
 * that date.
 */
using System;
using System.Windows;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    public class AdminVerificationForCurrentAdminViewModel : AdminVerificationViewModel
    {
        public AdminVerificationForCurrentAdminViewModel(IAdminModeVerification view)
           : base(view)
        {
        }

        private DateTime _timeStamp;
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set
            {
                // DateTime.Equals compares ticks only, so a value that differs just in Kind counts
                // as unchanged and raises nothing.
                if (DateTime.Equals(_timeStamp, value))
                    return;
                _timeStamp = value;
                // HeaderText is computed from TimeStamp, so bindings to the header must be told to
                // read it again.
                RaisePropertyChanged("HeaderText");
                RaisePropertyChanged("TimeStamp");
            }
        }

        public override string WithoutChangesText
        {
            get { return "Продолжить без пароля"; }
        }

        public override Visibility ApplyUserVisibility
        {
            get { return Visibility.Visible; }
        }

        public override string HeaderText
        {
            get
            {
                // The date is formatted as day, abbreviated month and four-digit year in the
                // current culture. Until TimeStamp is set, it is DateTime's default value.
                return @"
    В административном режиме возможны исправления, которые могут привести к ошибкам или разрушению структуры Вашей базы данных.
    
    Поэтому c " + TimeStamp.ToString("d MMM yyyy") + 
        @" г. работа в административном режиме возможна только по паролю, который высылается после подписания Вами дополнения к лицензионному соглашению.";
            }
        }
    }
}
