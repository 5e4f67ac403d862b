/*
 * Presents a dress model template in a list with edit, delete, copy and recover commands, and
 * works out from the template's hidden and locked flags which actions are available. It subscribes
 * to the template's PropertyChanged. Any change there makes Refresh re-announce the derived flags,
 * so the bound controls update.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Services;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
    public class DressModelTemplateDataModel : DataModelBase<DressModelTemplate>
    {

        public DressModelTemplateDataModel(DressModelTemplate item, ICommand editCommand, ICommand deleteCommand, ICommand copyCommand, ICommand recoverCommand)
            : base(item, editCommand, deleteCommand, null, copyCommand)
        {
            RecoverCommand = recoverCommand;
            if (item != null)
            {
                item.PropertyChanged += DressModelTemplateDataModel_PropertyChanged;
            }
        }

        void DressModelTemplateDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Refresh();
        }

        public string ModelName { get { return Item.ModelName; } }

        public bool IsHide { get { return Item.IsHide; } }

        /// <summary>
        /// A locked template is editable only in admin mode, which is read from the KIZSettings
        /// config on each evaluation.
        /// </summary>
        public bool CanEdit { get { return !Item.IsLocked || ConfigBase<KIZSettings>.Instance.AdminMode; } }

        /// <summary>
        /// CanDelete and CanRecover are always opposite: a hidden template can only be recovered.
        /// </summary>
        public bool CanDelete { get { return !IsHide; } }

        public bool CanRecover { get { return IsHide; } }

        /// <summary>
        /// Counted on every read and not re-announced by Refresh.
        /// </summary>
        public int DressModelsWithGtin { get { return Item.DressModelInstants.Count(x => x.GTIN != null); } }

        public ICommand RecoverCommand { get; private set; }
        public void Refresh()
        {
            RaisePropertyChanged(() => IsHide);
            RaisePropertyChanged(() => CanDelete);
            RaisePropertyChanged(() => CanRecover);
            RaisePropertyChanged(() => CanEdit);
        }
    }
}
