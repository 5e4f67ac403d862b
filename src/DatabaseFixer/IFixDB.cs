/*
 * A database repair step. Items holds entries, SelectedItems a chosen subset, and DoFix runs the
 * fix while reporting progress through an int-and-string callback.
 */
namespace Alnotor.RFID.KIZ.WPF.DatabaseFixer
{
    using System;
    using System.Collections.Generic;

    public interface IFixDB
    {
        IEnumerable<object> Items { get; }

        IEnumerable<object> SelectedItems { get; set; }

        void DoFix(Action<int, string> setPercents);
    }
}
