/*
 * Declares an update that receives the names of changed properties as strings.
 */
using System.Collections.Generic;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public interface IUpdateSettingsService
    {
        void Update(ICollection<string> changedProperties);
    }
}
