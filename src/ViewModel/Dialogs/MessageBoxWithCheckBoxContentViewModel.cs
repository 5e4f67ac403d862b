/*
 * Asks a yes/no question whose message is a caller-built TextBlock, and counts a confirmation only
 * when the user has ticked the agreement check box. ShowDialog resets the result and the check
 * box, fills the title, button texts and message container, and shows the view. It returns Result
 * once the view's ShowDialog returns. OkCommand and CancelCommand set Result and close the view,
 * so the caller sees the value from whichever command ran, or false when the window is closed
 * another way.
 */
using System;

using GalaSoft.MvvmLight.Command;

using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;


namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
  /// <summary>
  /// Модель представления для окна с выбором "Да"-"Нет" и подтверждением с помощью чекбокса.
  /// </summary>
  public class MessageBoxWithCheckBoxContentViewModel : DialogViewModel<IMessageBoxWithCheckBoxView>
  {

    /// <summary>
    /// Контейнер для сообщения
    /// </summary>
    public TextBlock MessageContainer
    {
      get { return messageContainer; }
      set
      {
        if (ReferenceEquals(messageContainer, value)) return;
        messageContainer = value;
        RaisePropertyChanged("MessageContainer");
      }
    }
    private TextBlock messageContainer;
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
    /// Результат диалога
    /// </summary>
    public Boolean? Result
    {
      get { return result; }
      private set
      {
        // Boolean.Equals here compares the nullable values as objects, so null against null counts
        // as equal and raises no notification.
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
    public MessageBoxWithCheckBoxContentViewModel(IMessageBoxWithCheckBoxView view) : base(view)
    {
      // Placeholder wrapping TextBlock, used until ShowDialog replaces it with the caller's
      // container.
      MessageContainer = new TextBlock();
      MessageContainer.TextWrapping = TextWrapping.Wrap;
      _view = view;
      OkCommand = new RelayCommand(OkResult);
      CancelCommand = new RelayCommand(CancelResult);
      Result = null;
    }

    public Boolean? ShowDialog(object owner,  String title, TextBlock messageContainer, String okText, String cancelText)
    {
      // Result starts at false rather than null, so closing the window without either command
      // still reports a refusal. UserAgrees is cleared so that a tick from an earlier showing does
      // not carry over.
      Result = false;
      UserAgrees = false;
      OkText = okText;
      CancelText = cancelText;
      this.Title = title;
      this.MessageContainer = messageContainer;

      _view.ShowDialog(owner);
      return Result;
    }

    /// <summary>
    /// Подтверждение
    /// </summary>
    public void OkResult()
    {
      // Confirming with the box unticked yields false: UserAgrees false gives Result false, the
      // same as cancelling.
      Result = UserAgrees;
      _view.Close();
    }

    /// <summary>
    /// Отказ
    /// </summary>
    public void CancelResult()
    {
      // Refusal gives false regardless of the check box.
      Result = false;
      _view.Close();
    }
  }
}
