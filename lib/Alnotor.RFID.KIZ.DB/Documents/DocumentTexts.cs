using System;
using System.Collections.Generic;
using System.Linq;

namespace Alnotor.RFID.KIZ.DB.Documents
{
    /// <summary>
    /// Names and titles the documents show in the lists.
    /// </summary>
    public static class DocumentTexts
    {
        public static string TypeName(DocumentType type)
        {
            switch (type)
            {
                case DocumentType.Marking: return "Маркировка";
                case DocumentType.RepeatMarking: return "Повторная маркировка";
                case DocumentType.Recode: return "Перемаркировка";
                case DocumentType.Sale: return "Продажа";
                case DocumentType.KIZReject: return "Списание КИЗ";
                case DocumentType.KIZRejectMarked: return "Списание маркированных КИЗ";
                case DocumentType.SaleReturn: return "Возврат в оборот";
                case DocumentType.Move: return "Отгрузка";
                case DocumentType.Query: return "Запрос";
                case DocumentType.MoveCommitSigns: return "Подтверждение КИЗ";
                case DocumentType.MoveOrderCommit: return "Подтверждение приёмки";
                case DocumentType.MoveOrderCancel: return "Отказ от приёмки";
                case DocumentType.Remarking: return "Сведения о КИЗ";
                default: return "Документ";
            }
        }

        /// <summary>
        /// "Продажа № 12 от 01.02.2024"; without a number only the date is given.
        /// </summary>
        public static string Title(string typeName, string number, DateTime date)
        {
            return string.IsNullOrEmpty(number)
                ? $"{typeName} от {date:dd.MM.yyyy}"
                : $"{typeName} № {number} от {date:dd.MM.yyyy}";
        }

        /// <summary>
        /// The exchange document made last: saved ones by id, unsaved ones after them.
        /// </summary>
        public static MarkirovkaExchangeDocument Last(IEnumerable<MarkirovkaExchangeDocument> documents)
        {
            return documents?.OrderBy(x => x.ID == 0 ? int.MaxValue : x.ID).LastOrDefault();
        }
    }
}
