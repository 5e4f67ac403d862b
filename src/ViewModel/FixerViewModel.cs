/*
 * Drives a dialog that lists the database fixes returned by Fixer, each in a checkbox wrapper that
 * starts checked. The Start command passes the checked fixes to Fixer.DoFixes and reports either
 * completion or the exception message through the message service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows.Input;
using Alnotor.RFID.KIZ.WPF.DatabaseFixer;
using Alnotor.RFID.KIZ.WPF.View;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;
using Ninject;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    public class FixerViewModel : ViewModelBase<IFixerView>
    {
        /// <summary>
        /// Pairs a fix with the checkbox state bound in the view; it is checked by default.
        /// </summary>
        public class FixerWrapper
        {
            public FixerWrapper(IFixDB fix)
            {
                Item = fix;
                IsChecked = true;
            }

            public IFixDB Item { get; private set; }

            public string Name
            {
                get
                {
                    if (Item == null)
                        return "";
                    // The display name is the DescriptionAttribute declared directly on the fix's
                    // runtime type, or null if the type has none.
                    return GetDescription(Item.GetType());
                }
            }
            public bool IsChecked { get; set; }

            private static string GetDescription(Type type)
            {
                var attributes = (DescriptionAttribute[])type.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length == 0)
                    return null;
                return attributes[0].Description;
            }
        }

        public ICommand Start { get; private set; }
        public IEnumerable<FixerWrapper> Items { get; }

        public FixerViewModel(IFixerView view)
            : base(view)
        {
            // ToArray keeps one fixed set of wrappers. Without it, each enumeration would create
            // new wrappers that start checked again and lose the user's choices.
            Items = ViewModelLocator.Instance.GetInstance<Fixer>().GetFixes().Select(x => new FixerWrapper(x)).ToArray();
            Start = new RelayCommand(DoFixes);
        }

        public void ShowDialogWindow()
        {
            ViewCore.ShowDialog(null);
        }

        private void DoFixes()
        {
            // Materialised before running, so Fixer receives exactly the fixes checked when Start
            // was pressed.
            var needToDo = Items.Where(x => x.IsChecked).Select(x => x.Item).ToArray();

            try
            {
                ViewModelLocator.Instance.GetInstance<Fixer>().DoFixes(needToDo);
                ViewModelLocator.Instance.Get<IMessageService>().ShowMessage(this, "Исправление завершено!");
            }
            catch (Exception e)
            {
                ViewModelLocator.Instance.Get<IMessageService>().ShowError(this, "Исправление завершено c ошибкой! " + e.Message);
            }
        }
    }
}
