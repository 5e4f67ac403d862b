/*
 * Groups the stock rows of one clothing model for the marking screen, carrying the model's name,
 * image path and one item view model for each Remain. Instances compare equal, and hash alike, by
 * the identity of their DressModel. This lets a list match a group to its model through Equals or
 * IsDressModel. Hiding follows the model's flag and cannot be changed from here.
 */
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.WPF.Helpers;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
  public class RemainsForMarkingDataModel : IHidable, INotifyPropertyChanged
  {
    private DressModel model;
    private string _imagePath;
    private string _modelName;
    private IEnumerable<RemainsItemForMarkingDataModel> _remainItems;

    /// <summary>
    /// The item list is built once here with ToList, and every item gets the same select command;
    /// Items never changes after construction.
    /// </summary>
    public RemainsForMarkingDataModel(string modelName, DressModel model, string imagePath, IEnumerable<Remain> remains,
      ICommand selectCommand)
    {
      ModelName = modelName;
      // The raw image name goes through ImageHelper, so ImagePath holds the resolved path rather
      // than the value that was passed in.
      ImagePath = ImageHelper.GetImagePath(imagePath);
      this.model = model;
      Items = remains.Select(x => new RemainsItemForMarkingDataModel(x, selectCommand)).ToList();
    }

    public string ModelName
    {
      get => _modelName;
      private set
      {
        if (string.Equals(_modelName, value, StringComparison.Ordinal))
          return;
        _modelName = value;
        OnPropertyChanged("ModelName");
      }
    }

    /// <summary>
    /// This is computed by ModelsHelper on every read rather than stored.
    /// </summary>
    public string ModelFullName => ModelsHelper.GetModelFullName(model);

    public string ImagePath
    {
      get => _imagePath;
      private set
      {
        if (string.Equals(_imagePath, value, StringComparison.Ordinal))
          return;
        _imagePath = value;
        OnPropertyChanged("ImagePath");
      }
    }

    public IEnumerable<RemainsItemForMarkingDataModel> Items
    {
      get => _remainItems;
      private set
      {
        if (_remainItems == value)
          return;
        _remainItems = value;
        OnPropertyChanged("Items");
      }
    }

    public bool IsHide
    {
      get => model.IsHide;
      // Assigning the current value does nothing, and any real change throws
      // NotSupportedException.
      set
      {
        if (IsHide == value)
          return;
        throw new NotSupportedException();
      }
    }

    public override bool Equals(object obj)
    {
      if (obj is RemainsForMarkingDataModel)
      {
        var remainsForMarkingDataModel = obj as RemainsForMarkingDataModel;
        // Equality is reference identity of the DressModel, so a group whose model is null never
        // equals anything, itself included.
        if ((object)model != null && (object)remainsForMarkingDataModel.model != null)
          return (object)model == (object)remainsForMarkingDataModel.model;
      }

      return false;
    }

    public override int GetHashCode()
    {
      // This matches Equals: groups that share a model share a hash, and groups without a model
      // fall back to the object's own hash.
      if (model != null)
        return model.GetHashCode();
      return base.GetHashCode();
    }

    public bool IsDressModel(DressModel dressModel)
    {
      return (object)model == (object)dressModel;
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
