/*
 * Holds the single status line shown to the user, with a message text and a StatusType, and
 * notifies the view whenever either one changes. The Set overloads format the message with
 * string.Format (only when arguments are given) and then set the type, and Reset clears it back
 * to an empty Info state.
 */
using System;
using System.ComponentModel;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
  public class StatusMessage : INotifyPropertyChanged
  {
    private string _message;
    private StatusType _statusType;

    public StatusMessage()
    {
    }

    public StatusMessage(string message)
    {
      // With no arguments the message is used as given, so a literal brace in it is kept.
      Set(message);
    }

    public StatusMessage(string message, StatusType statusType)
    {
      Set(statusType, message);
    }

    public string Message
    {
      get => _message;
      set
      {
        if (string.Equals(_message, value, StringComparison.Ordinal))
          return;
        _message = value;
        OnPropertyChanged("Message");
      }
    }

    public StatusType StatusType
    {
      get => _statusType;
      set
      {
        if (_statusType == value)
          return;
        _statusType = value;
        OnPropertyChanged("StatusType");
      }
    }

    public void Reset()
    {
      Message = null;
      StatusType = StatusType.Info;
    }

    public void Set(string message, params object[] args)
    {
      // Setting Message directly skips formatting; this overload formats only when arguments are
      // given, and also resets the type to Info.
      Message = args == null || args.Length == 0 ? message : string.Format(message, args);
      StatusType = StatusType.Info;
    }

    public void Set(StatusType statusType, string message, params object[] args)
    {
      // The message is assigned before the type, so listeners see Message change first.
      Message = args == null || args.Length == 0 ? message : string.Format(message, args);
      StatusType = statusType;
    }

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    public virtual void OnPropertyChanged(string propertyName)
    {
      var propertyChanged = PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
