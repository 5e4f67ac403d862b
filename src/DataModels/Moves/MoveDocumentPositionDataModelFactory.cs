/*
 * Builds the position model for a movement document, choosing the subclass by the document's
 * turnover type. Additional expenses and gift certificate documents get the model that permits a
 * zero price; all others get the one requiring at least 1. The overloads chain, each adding one
 * step: choose the type, load the position through Item, then set IsNew.
 */
using Alnotor.RFID.KIZ.DB.Moves;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.ViewModel;

namespace Alnotor.RFID.KIZ.WPF.DataModels.Moves
{
    public static class MoveDocumentPositionDataModelFactory
    {
	    public static MoveDocumentPositionDataModel Create(MoveDocumentDataModel moveDocument,
		    MovePosition movePosition, bool isNew)
	    {
		    var result = Create(moveDocument, movePosition);
		    result.IsNew = isNew;
		    return result;
	    }

	    public static MoveDocumentPositionDataModel Create(MoveDocumentDataModel moveDocument, MovePosition movePosition)
	    {
		    var result = Create(moveDocument);
		    // Assigning Item runs RefreshData, so the returned model already holds the position's
		    // price, NDS and KIZ.
		    result.Item = movePosition;
		    return result;
	    }

	    public static MoveDocumentPositionDataModel Create(MoveDocumentDataModel moveDocument)
	    {
		    if (moveDocument.TurnoverType == TurnoverTypeEnum.AdditionalExpenses ||
			    moveDocument.TurnoverType == TurnoverTypeEnum.GiftCertificate)
		    {
			    var result
				    = new MoveDocumentPositionPermitZeroPriceDataModel(moveDocument);
			    return result;
		    }
		    else
		    {
			    var result
				    = new MoveDocumentPositionMainDataModel(moveDocument);
			    return result;
		    }
	    }
    }
}
