/*
 * States of marking, from model and KIZ selection through marking to the two end states.
 * OnItemMarked is a delegate taking the MarkingItem concerned.
 */
using Alnotor.RFID.KIZ.DB;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
    public enum MarkingStatus
    {
        SelectModel,
        SelectKIZ,
        DoMarking,
        EndOfModels,
        EndOfKIZ,
    }

    public delegate void OnItemMarked(MarkingItem item);
}
