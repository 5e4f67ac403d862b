/*
 * Shows a yes/no confirmation naming the item to delete, parented to the window behind the given
 * view, and runs the action only if the user answers yes.
 */
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Ninject;
using System;
using System.Waf.Applications;
using System.Waf.Applications.Services;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
	public static class QuestionHelper
	{
		internal static void DoDelete(string nameForDelete, IView owner, Action doAction)
		{
			string stringQuestion = String.Format("Вы уверены, что хотите удалить [{0}]?", nameForDelete);
			// GetOwner returns null for a hidden window or an unrecognized owner, and in that case
			// the question is shown without an owner.
			var ownerWindow = Helpers.DialogHelper.GetOwner(owner);
			var messageSerivce = ViewModelLocator.Instance.Get<IMessageService>();
			var question = messageSerivce.ShowYesNoQuestion(ownerWindow, stringQuestion);
			if (question)
			{
				doAction();
			}
		}
	}
}
