using System;
using System.Collections.Generic;
using Alnotor.Core;

namespace Alnotor.RFID.KIZ.IO
{
    /// <summary>
    /// Справочные данные системы Маркировка: КИЗ участника, карточки товаров, участники оборота.
    /// Участника система узнаёт по сертификату, которым подписан запрос.
    /// </summary>
    public interface IMarkingWebInteractionService
    {
        List<KIZFromGISM> LoadAllKIZes(ref string certificateThumbprint, ILog log, Action<double> setPercent);

        List<StockedUnmarckedKIZFromGISM> LoadAllStockedUnmarckedKIZ(ref string certificateThumbprint, ILog log, Action<double> setPercent);

        List<StockedMarkedKizFromGism> LoadAllStockedMarkedKiz(ref string certificateThumbprint, ILog log, Action<double> setPercent);

        /// <summary>
        /// Карточка товара по GTIN; null, если товара с таким GTIN нет.
        /// </summary>
        ProductionInfoFromGISM GetProductionInfo(ref string certificateThumbprint, string gtin, ILog log);

        List<IApplicantFromGISM> LoadAllApplicants(ref string certificateThumbprint, ILog log, Action<double> setPercent);

        /// <summary>
        /// Участники, у которых наименование, ИНН, КПП или GLN содержит текст (без подписи).
        /// </summary>
        IEnumerable<IApplicantFromGISM> GetApplicantsHint(string text, ILog log);
    }
}
