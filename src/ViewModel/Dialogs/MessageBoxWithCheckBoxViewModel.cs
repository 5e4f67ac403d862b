/*
 * Asks a yes/no question with a plain text message, and treats a confirmation as valid only when
 * the agreement check box is ticked. ShowDialog fills Title, Message and the button texts, resets
 * Result and UserAgrees, and shows the view. It returns Result after the view's ShowDialog
 * returns. The two relay commands write Result and close the view. The returned value is true only
 * when the user ticked the box and then chose OK.
 */
using System;

using GalaSoft.MvvmLight.Command;

using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System.Windows.Input;


namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
  /// <summary>
  /// Модель представления для окна с выбором "Да"-"Нет" и подтверждением с помощью чекбокса.
  /// </summary>
  public class MessageBoxWithCheckBoxViewModel : DialogViewModel<IMessageBoxWithCheckBoxView>
  {

    #region Свойства

    /// <summary>
    /// Признак принятия условий диалога
    /// </summary>
    public bool UserAgrees
    {
      get { return userAgrees; }
      set
      {
        if (userAgrees == value) return;
        userAgrees = value;
        RaisePropertyChanged("UserAgrees");
      }
    }
    private bool userAgrees;

    /// <summary>
    /// Заголовок
    /// </summary>
    public String Title
    {
      get { return title; }
      // Title and the button texts have private setters, so only ShowDialog changes them between
      // showings.
      private set
      {
        if (String.Equals(title, value, StringComparison.Ordinal)) return;
        title = value;
        RaisePropertyChanged("Title");
      }
    }
    private String title;

    /// <summary>
    /// Текст для кнопки согласия
    /// </summary>
    public String OkText
    {
      get { return okText; }
      private set
      {
        if (String.Equals(okText, value, StringComparison.Ordinal)) return;
        okText = value;
        RaisePropertyChanged("OkText");
      }
    }
    private String okText;

    /// <summary>
    /// Текст для кнопки отказа
    /// </summary>
    public String CancelText
    {
      get { return cancelText; }
      private set
      {
        if (String.Equals(cancelText, value, StringComparison.Ordinal)) return;
        cancelText = value;
        RaisePropertyChanged("CancelText");
      }
    }
    private String cancelText;

    /// <summary>
    /// Текст сообщения
    /// </summary>
    public String Message
    {
      get { return message; }
      private set
      {
        if (String.Equals(message, value, StringComparison.Ordinal)) return;
        message = value;
        RaisePropertyChanged("Message");
      }
    }
    private String message;

    /// <summary>
    /// Результат диалога
    /// </summary>
    public Boolean? Result
    {
      get { return result; }
      private set
      {
        // Nullable values are compared as boxed objects, so setting null when the field is already
        // null is skipped.
        if (Boolean.Equals(result, value)) return;
        result = value;
        RaisePropertyChanged("Result");
      }
    }
    private Boolean? result;


    public ICommand OkCommand
    {
      get { return okCommand; }
      private set
      {
        if (ReferenceEquals(okCommand, value)) return;
        okCommand = value;
        RaisePropertyChanged("OkCommand");
      }
    }
    private ICommand okCommand;


    public ICommand CancelCommand
    {
      get { return cancelCommand; }
      private set
      {
        if (ReferenceEquals(cancelCommand, value)) return;
        cancelCommand = value;
        RaisePropertyChanged("CancelCommand");
      }
    }
    private ICommand cancelCommand;

    #endregion

    IMessageBoxWithCheckBoxView _view;
    public MessageBoxWithCheckBoxViewModel(IMessageBoxWithCheckBoxView view) : base(view)
    {
      _view = view;
      OkCommand = new RelayCommand(OkResult);
      CancelCommand = new RelayCommand(CancelResult);
      // The field is already null at this point, so the setter returns early and no notification
      // is raised.
      Result = null;
    }

    public Boolean? ShowDialog(object owner,  String title, String message, String okText, String cancelText)
    {
      // Resetting to false means a window closed by other means reports refusal. Clearing
      // UserAgrees stops an earlier tick from being reused.
      Result = false;
      UserAgrees = false;
      Message = message;
      OkText = okText;
      CancelText = cancelText;
      this.Title = title;

      _view.ShowDialog(owner);
      return Result;
    }

    /// <summary>
    /// Подтверждение
    /// </summary>
    public void OkResult()
    {
      // Example: a ticked box gives true, while an unticked box gives false even though OK was
      // chosen.
      Result = UserAgrees;
      _view.Close();
    }

    /// <summary>
    /// Отказ
    /// </summary>
    public void CancelResult()
    {
      // Cancel ignores the check box.
      Result = false;
      _view.Close();
    }
  }
}
