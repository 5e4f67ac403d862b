/*
 * Attached to a ContentControl, it switches RFID reading on and off through IsEnable; detaching
 * also stops the reader. For each tag read, it passes the tag's TID bit string to Command. When
 * ResultCommand is bound, it also builds a ReadingResult holding the tag's GTIN, its KIZ status,
 * the matching KIZ record and the dress model, and passes that on. Reading needs a configured
 * reader URL. If the URL is empty or StartRead returns false, IsEnable is set back to false.
 */
using Alnotor.RFID.KIZ.WPF.AppMigrations;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Ninject;

namespace Alnotor.RFID.KIZ.WPF.Behaviors
{
    public class RFIDBehavior : Behavior<ContentControl>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(RFIDBehavior), new PropertyMetadata(null));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty ResultCommandProperty = DependencyProperty.Register(nameof(ResultCommand), typeof(ICommand), typeof(RFIDBehavior), new PropertyMetadata(null));

        public ICommand ResultCommand
        {
            get { return (ICommand)GetValue(ResultCommandProperty); }
            set { SetValue(ResultCommandProperty, value); }
        }

        public static readonly DependencyProperty IsEnableProperty = DependencyProperty.Register(nameof(IsEnable), typeof(bool), typeof(RFIDBehavior), new PropertyMetadata(false, OnSourceChanged));

        public bool IsEnable
        {
            get { return (bool)GetValue(IsEnableProperty); }
            set { SetValue(IsEnableProperty, value); }
        }

        /// <summary>
        /// Setting IsEnable to true starts reading and setting it to false stops it.
        /// </summary>
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var checkged = (RFIDBehavior)d;

            if (e.NewValue != e.OldValue)
            {
                if ((bool)e.NewValue)
                {
                    checkged.AssociatedObject_Loaded();
                }
                else
                {
                    checkged.AssociatedObject_Unloaded();
                }
            }
        }

        /// <summary>
        /// The reader is stopped and closed only when a reader URL is set, the same condition under
        /// which it was started.
        /// </summary>
        private void AssociatedObject_Unloaded()
        {
            if (!String.IsNullOrEmpty(KIZSettings.Instance.RfidReaderUrl))
            {
                ViewModelLocator.Instance.Get<IRfidService>().StopRead(true);
                ViewModelLocator.Instance.Get<IRfidService>().CloseReader();
            }
        }

        private void AssociatedObject_Loaded()
        {
            if (!IsEnable)
                return;

            bool canRead = !String.IsNullOrEmpty(KIZSettings.Instance.RfidReaderUrl);
            if (canRead)
            {
                // The bool returned by StartRead becomes canRead, so a reader that fails to start
                // turns IsEnable back off at the end of this method.
                canRead = ViewModelLocator.Instance.Get<IRfidService>().StartRead(x =>
                {
                    // Invoke runs the handling on the application dispatcher and waits for it to
                    // finish, so both commands and the database queries run there.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Command?.Execute(x.TID.BinaryString);
                        if(ResultCommand != null)
                        {
                            DataModels.ReadingResult readingResult = new DataModels.ReadingResult { RfidTag = x };


                            // gtin stays null unless the tag's EPC is an SGTIN. A
                            // NullReferenceException while reading the EPC bank is logged and not
                            // rethrown.
                            string gtin = null;
                            try
                            {
                                var tagInfo = x.EPCUIIBANK.EPCUII;
                                if (tagInfo is Alnotor.RFID.GS1.Epc.Sgtin) // не должно быть не СГТИН
                                    gtin = (tagInfo as Alnotor.RFID.GS1.Epc.Sgtin).EAN13;
                            }
                            catch (NullReferenceException ex)
                            {
                                KIZApp.Instance.Log.Write(ex);
                            }

                            readingResult.KizStatus = DetermineKizStatus(x);
                            // The KIZ record is looked up first by the written tag id and then by
                            // the signed TID.
                            DB.KIZEntity kiz = ViewModelLocator.Instance.Get<IDatabase>().KIZEntities.Where(e => e.WritedTagId == x.TagId).FirstOrDefault();

                            // могут быть маркированные КИЗы у которых неизвестен TID при записи
                            if (kiz == null)
                                kiz = ViewModelLocator.Instance.Get<IDatabase>().KIZEntities.Where(e => e.SignTID == x.TID.BinaryString).FirstOrDefault();

                            readingResult.KIZ = kiz;

                            // ищем модель через КИЗ или если его нет GTIN
                            // если ничего не получилось и нашли какой-то КИЗ то берем его GTIN
                            var foundedDress = kiz?.Owner != null ? kiz.Owner.DressModel : ViewModelLocator.Instance.Get<IDatabase>().DressModels.Where(e => (e.GTIN ?? "").EqualsIgnoreCase(gtin)).FirstOrDefault();
                            readingResult.Model = foundedDress;
                            readingResult.GTIN = gtin;
                            // The stored KIZ GTIN fills in only the reported GTIN; the model
                            // lookup above has already run with the null value.
                            if (gtin == null && kiz != null)
                            {
                                readingResult.GTIN = kiz.GTIN;
                            }

                            ResultCommand?.Execute(readingResult);
                        }
                    }));
                },true);
            }

            // Writing false here fires OnSourceChanged, which runs the stop path; this happens
            // only when reading could not start.
            if (IsEnable != canRead) IsEnable = canRead;
        }


        /// <summary>
        /// The status comes from the KIZ record whose SignTID equals the tag's TID. A marking item
        /// together with an owner means the KIZ was used here, as remainder marking when the
        /// session's MarkingRest is true. Any other record is judged by
        /// DetermineKizStatusForAnother, and no record gives Unknown.
        /// </summary>
        private DataModels.ReadingResultKizStatus DetermineKizStatus(RfidTag rfidTag)
        {
            var entities = ViewModelLocator.Instance.Get<IDatabase>().KIZEntities;
            var kizAtTID = entities.Where(ke => ke.SignTID == rfidTag.TID.BinaryString).ToList().FirstOrDefault();

            if (kizAtTID != null)
            {
                var markingItem = ViewModelLocator.Instance.Get<IDatabase>().MarkingItems.Where(mi => mi.KIZEntity == kizAtTID).FirstOrDefault();
                if (markingItem != null && kizAtTID.Owner != null)
                {
                    if (markingItem.MarkingSession?.MarkingRest == true)
                    {
                        return DataModels.ReadingResultKizStatus.MarkedRemainderMe;
                    }
                    else
                    {
                        return DataModels.ReadingResultKizStatus.MarkedMe;
                    }
                }
                else
                {
                    return DetermineKizStatusForAnother(kizAtTID);
                }
            }

            return DataModels.ReadingResultKizStatus.Unknown;
        }

        /// <summary>
        /// A unify KIZ counts as individualized by the issuer, marked or not according to
        /// IsMarkedInGISM. Any other KIZ is MarkedAnother only when that flag is true. A null flag
        /// counts as false in both branches.
        /// </summary>
        private DataModels.ReadingResultKizStatus DetermineKizStatusForAnother(DB.KIZEntity kiz)
        {
            if (kiz.IsUnify)
            {
                if (kiz.IsMarkedInGISM == true)
                {
                    return DataModels.ReadingResultKizStatus.IndividualizedIssuerAndMarked;
                }
                else
                {
                    return DataModels.ReadingResultKizStatus.IndividualizedIssuerNotMarked;
                }

            }
            else
            {
                if (kiz.IsMarkedInGISM == true)
                {
                    return DataModels.ReadingResultKizStatus.MarkedAnother;
                }
                else
                {
                    return DataModels.ReadingResultKizStatus.Unknown;
                }
            }
        }



        /// <summary>
        /// Detaching stops and closes the reader whatever the value of IsEnable.
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject_Unloaded();
            base.OnDetaching();
        }
    }
}
