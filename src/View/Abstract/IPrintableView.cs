/*
 * Marks a view that can print itself through one parameterless method.
 */
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    public interface IPrintableView
    {
        void Print();
    }
}
