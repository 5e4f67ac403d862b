using System;
using System.Collections.Generic;

namespace Alnotor.RFID.KIZ.WPF.Services
{
	/// <summary>
	/// Обработчик измененных настроек
	/// </summary>
	public class UpdateSettingsService : IUpdateSettingsService
	{
		private readonly IDatabase _database;
		private readonly IDispatcherService _dispatcherService;

		/// <summary>
		/// Конструктор
		/// </summary>
		public UpdateSettingsService(IDatabase database, IDispatcherService dispatcherService)
		{
			this._database = database;
			this._dispatcherService = dispatcherService;
		}

		/// <summary>
		/// Обновить состояние приложения в соответствии с измененными настройками
		/// </summary>
		/// <param name="changedProperties">Имена измененных свойств в настройках приложения</param>
		public void Update(ICollection<string> changedProperties)
		{
		    // Only a change to ShowHided affects the filtered lists; other setting changes are
		    // ignored here.
		    if (changedProperties.Contains("ShowHided"))
		    {
		        // Refreshes run on the dispatcher because the filtered views are bound to the UI.
		        this._dispatcherService.InvokeSilent(() =>
		        {
                    this._database.FilteredDressModels.Refresh();
                    this._database.FilteredDressModelTemplates.Refresh();
                    this._database.FilteredKIZEntities.Refresh();
                    this._database.FilteredMoveDocuments.Refresh();
                    this._database.FilteredRemains.Refresh();
                    this._database.FilteredSaleDocuments.Refresh();
                });
		    }
		}
	}
}
