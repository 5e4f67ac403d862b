/*
 * Collects a range of KIZ sign numbers, typed in or filled from a scanned barcode, and stores each
 * number in the range that is not yet in the database. Close_CanExecute keeps the confirm command
 * disabled until the required fields are filled, and Close_Executed closes the dialog only when
 * OnEnd succeeds. InsertBarcode fills the same fields and may call OnEnd directly. OnEnd splits
 * the start and end serials into a shared prefix and a numeric tail, builds one number per tail
 * value and saves the new entities in one batch. A key handler blocks letters past F and
 * upper-cases A to F in the edits it is attached to.
 */
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Alnotor.WPF.Collections;
using DevExpress.Xpf.Editors;    
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Alnotor.RFID.KIZ.WPF.View
{
	/// <summary>
	/// Interaction logic for AddKIZRange.xaml
	/// </summary>
	public partial class AddKIZRange : Window , IAddKIZRange
    {
        /// <summary>
        /// Taken from ViewModelLocator in the constructor; OnEnd uses it to look up existing
        /// numbers and to save new ones.
        /// </summary>
        IDatabase _database;

		public AddKIZRange()
		{
			this.InitializeComponent();

            _database = ViewModelLocator.Instance.Database;

            var displayKizTypeList = KIZHelper.GetKIZDescriptions();
            foreach (var kizDescription in displayKizTypeList)
            {
                var item = new ComboBoxItem();
                item.Content = kizDescription.Description;
                // OnEnd reads this Tag back by index 0, 1 and 2 as type, origin and size, so the
                // order here must match.
                item.Tag = new Object[3] { kizDescription.SignType, kizDescription.SignOrigin, kizDescription.SignSize };
                cbKIZType.Items.Add(item);
            }
        }

		/// <summary>
		/// The command parameter chooses the case: null cannot run, false (cancel) always can, and
		/// true needs both start parts, the end part, a country and a KIZ type.
		/// </summary>
		private void Close_CanExecute( object sender, CanExecuteRoutedEventArgs e )
		{
            e.Handled = true;
            bool? resultDialog = (bool?)e.Parameter;
            if (resultDialog != null)
            {
                if (resultDialog.Value)
                {
                    e.CanExecute = true;
                    if (String.IsNullOrEmpty(tbStartPart1.Text))
                    {
                        e.CanExecute = false;
                    }
                    if (String.IsNullOrEmpty(tbStartPart2.Text))
                    {
                        e.CanExecute = false;
                    }
                    if (String.IsNullOrEmpty(tbEndPart2.Text))
                    {
                        e.CanExecute = false;
                    }
                    if (cbStartCountry.SelectedIndex < 0)
                    {
                        e.CanExecute = false;
                    }
                    if (cbKIZType.SelectedIndex < 0)
                    {
                        e.CanExecute = false;
                    }

                    return;
                }
                else
                {
                    e.CanExecute = true;
                    return;
                }
            }
            e.CanExecute = false;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            bool? resultDialog = (bool?)e.Parameter;

            if (resultDialog == null)
                return;

            // When OnEnd returns false the dialog stays open and keeps the entered values.
            if (OnEnd(resultDialog.Value))
            {                
                DialogResult = resultDialog;
                Close();
            }
        }       

        /// <summary>
        /// Returns true without work when cancelling; otherwise returns false on any invalid input
        /// or declined prompt, and true once the range is saved.
        /// </summary>
        private bool OnEnd(bool resultDialog)
        {
            if (!resultDialog)
                return true;

            string startCountryString = (string)((ComboBoxItem)cbStartCountry.Items[cbStartCountry.SelectedIndex]).Content;           
            Object[] kizTypeArr = (Object[])((ComboBoxItem)cbKIZType.Items[cbKIZType.SelectedIndex]).Tag;
            SignTypeEnum signType = (SignTypeEnum)kizTypeArr[0];
            SignOriginEnum signOriginType = (SignOriginEnum)kizTypeArr[1];
            SignSizeEnum signSizeType = (SignSizeEnum)kizTypeArr[2];
            string startPart1 = tbStartPart1.Text;
            ulong startPart2Val;
            // Both serial tails must parse as hexadecimal and have equal lengths before the prefix
            // search.
            if (!ulong.TryParse(tbStartPart2.Text, System.Globalization.NumberStyles.HexNumber, null, out startPart2Val))
            {
                return false;
            }
            ulong endPart2Val;
            if (!ulong.TryParse(tbEndPart2.Text, System.Globalization.NumberStyles.HexNumber, null, out endPart2Val))
            {
                return false;
            }
            string startPart2 = tbStartPart2.Text;
            string endPart2 = tbEndPart2.Text;
            if (startPart2.Length != endPart2.Length)
            {
                return false;
            }
            string restPart2 = "";
            int startPart3 = 0;
            int endPart3 = 0;

            // Finds the longest common prefix by dropping one more trailing character on each
            // pass, and the first match wins. For "A0005" and "A0012", length 1 compares "A000"
            // with "A001", which differ, and length 2 matches "A00", giving tails 5 and 12. The
            // tails are parsed as decimal, so a tail holding a hex letter makes OnEnd return
            // false.
            for (int length = 1; (startPart2.Length - length) > 0; length++)
            {
                if (startPart2.Substring(0, startPart2.Length - length) == endPart2.Substring(0, endPart2.Length - length))
                {
                    restPart2 = startPart2.Substring(0, startPart2.Length - length);
                    if(!int.TryParse(startPart2.Substring(startPart2.Length - length), out startPart3))
                    {
                        return false;
                    }
                    if(!int.TryParse(endPart2.Substring(endPart2.Length - length), out endPart3))
                    {
                        return false;
                    }
                    break;
                }
            }
            // A range with no shared prefix, or whose end tail is not above the start tail, is
            // rejected; this includes identical serials.
            if(String.IsNullOrEmpty(restPart2) || endPart3 <= startPart3)
            {
                return false;
            }

            // The count is inclusive, so 5 to 12 is 8 numbers; above 255 the user must confirm.
            if((endPart3 - startPart3 + 1) > 255)
            {
                if(MessageBox.Show("Выбран большой диапазон!\nCоздание может занять продолжительное время.\nПродолжить?", "Создание диапазона КИЗ", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    return false;
                }
            }

            // The tail width comes from the typed serial: in the example it is 2, so tail 5
            // formats as "05" and rebuilds "A0005".
            int part3Length = startPart2.Length - restPart2.Length;
            var entities = _database.KIZEntities;
            List<KIZEntity> insertKizEntityList = new List<KIZEntity>();           

            for(int curPart3 = startPart3; curPart3 < endPart3 + 1; curPart3++)
            {
                // Each number is built as country, first part, then prefix plus padded tail;
                // numbers already in KIZEntities are skipped, so rerunning a range adds only the
                // missing ones.
                string strKiz = string.Format("{0}-{1}-{2}{3}", startCountryString, startPart1, restPart2, curPart3.ToString("D" + part3Length.ToString()));
                var kizEntity = entities.FirstOrDefault(x => x.SignNum == strKiz);
                if (kizEntity == null)
                {
                    kizEntity = new KIZEntity();
                    kizEntity.SignNum = strKiz;
                    kizEntity.SignType = signType;
                    kizEntity.OriginId = signOriginType;
                    kizEntity.SignSizeType = signSizeType;
                    insertKizEntityList.Add(kizEntity);
                }
            }
            try
            {
                // The wait cursor covers only the batch add and is reset even if the add throws;
                // SaveChanges runs afterwards.
                CursorHelper.SetWaitCursor();
                _database.AddRangeKiz(insertKizEntityList);
            }
            finally
            {
                CursorHelper.ResetCursor();
            }
            _database.SaveChanges();
            return true;
        }

        public bool? ShowDialog( object owner )
		{
			return DialogHelper.ShowDialog( this, owner );
		}

        /// <summary>
        /// Expects a semicolon-separated barcode with exactly 16 fields and ignores anything else.
        /// Fields 4 to 9 give the country, first part, start tail and end tail, and the end serial
        /// reuses field 7 as its front.
        /// </summary>
        public void InsertBarcode(string barcode)
        {
            string[] kizBarcodeArr = Regex.Split(barcode, ";");
            if (kizBarcodeArr.Length != 16)            
                return;

            string countryString = kizBarcodeArr[4];
            string part1 = kizBarcodeArr[5] + kizBarcodeArr[6];
            string part2 = kizBarcodeArr[7] + kizBarcodeArr[8];
            string lastpart2 = kizBarcodeArr[7] + kizBarcodeArr[9];

            // The boxes are cleared first, so an unmatched country leaves them empty.
            tbStartPart1.Clear();
            tbStartPart2.Clear();
            tbEndPart2.Clear();
            
            foreach (ComboBoxItem countryComboBoxItem in cbStartCountry.Items)
            {
                if (countryComboBoxItem.Content.ToString() == countryString)
                {
                    cbStartCountry.SelectedValue = countryComboBoxItem;
                    tbStartPart1.Text = part1;
                    tbStartPart2.Text = part2;
                    tbEndPart2.Text = lastpart2;

                    // If a KIZ type is already chosen, the range is created at once and the dialog
                    // closes with true. Otherwise, or if OnEnd fails, the filled fields wait for
                    // the user.
                    if (cbKIZType.SelectedIndex < 0)
                    {
                        break;
                    }
                    else
                    {
                        if (OnEnd(true))
                        {
                            DialogResult = true;
                            this.Close();
                            return;
                        }
                        break;
                    }                 
                }
            }
        }

        private void cbStartCountry_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The end country box mirrors the start selection; the null check covers calls made
            // before cbEndCountry is assigned.
            if (cbEndCountry != null)
            {
                cbEndCountry.SelectedIndex = cbStartCountry.SelectedIndex;
            }
        }

        private void TextEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ModifierKeys keyMods = System.Windows.Input.Keyboard.Modifiers;
            // Keys pass untouched only while exactly Control is held, so shortcuts such as Ctrl+V
            // still work; with no modifier or any other modifier, the letters G to Z are dropped.
            if (keyMods != ModifierKeys.Control)
            {
                if (e.Key > Key.F && e.Key <= Key.Z)
                {
                    e.Handled = true;
                    return;
                }              
                
                // A to F are inserted by hand as upper case at the caret, which then moves past
                // the new character; marking the key handled stops the lower-case letter from also
                // being typed.
                if( e.Key >= Key.A && e.Key <= Key.F )
                {
                    var textEdit = sender as TextEdit;
                    int caretIndex = textEdit.CaretIndex;                   

                    if (caretIndex >= 0 && caretIndex <= textEdit.Text.Length)
                    {
                        textEdit.Text = textEdit.Text.Insert(textEdit.CaretIndex, (ToChar(e.Key).ToString()).ToUpper());
                        textEdit.CaretIndex = caretIndex + 1;
                    }
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Relies on Key.A to Key.Z being consecutive: Key.C gives 97 + 2, the character 'c', and
        /// any other key gives '\0'.
        /// </summary>
        public static char ToChar(Key key)
        {
            char c = '\0';

            if (key >= Key.A && key <= Key.Z)
                c = (char)(97 + (key - Key.A));

            return c;
        }
	}
}
