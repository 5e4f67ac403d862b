using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// Задание обмена с GS1: an export of models for GTINs, or a load of all models that already
    /// have GTINs. The task goes through its statuses until OK.
    /// </summary>
    public class GS1ExchangeTask
    {
        public GS1ExchangeTask()
        {
            CreationTime = DateTime.Now;
            Status = Statuses.ToSend;
            Type = Types.Export;
            DressModels = new List<DressModel>();
        }

        /// <summary>
        /// An export of the given models.
        /// </summary>
        public GS1ExchangeTask(IEnumerable<DressModel> dressModels)
            : this()
        {
            DressModels = dressModels.ToList();
        }

        public int ID { get; set; }

        public DateTime CreationTime { get; set; }

        public Types Type { get; set; }

        public Statuses Status { get; set; }

        /// <summary>
        /// File of the current stage (the export sent, or the answer received).
        /// </summary>
        public string FileName { get; set; }

        public int NumberOfAttempts { get; set; }

        public bool Canceled { get; set; }

        /// <summary>
        /// The models exported.
        /// </summary>
        /// <remarks>
        /// Marked Required so that loading the set includes the links: a many-to-many link is not
        /// filled in by loading both sides alone. The list itself may be empty.
        /// </remarks>
        [Required]
        public List<DressModel> DressModels { get; set; }

        public enum Types
        {
            [Description("Выгрузка моделей")]
            Export = 0,
            [Description("Загрузка всех моделей")]
            LoadAll = 1
        }

        public enum Statuses
        {
            [Description("Подготовка к отправке")]
            ToSend = 0,
            [Description("Отправка")]
            ToUpload = 1,
            [Description("Отправлено")]
            Sent = 2,
            [Description("Обрабатывается")]
            InProgress = 3,
            [Description("Получение результата")]
            ToDownload = 4,
            [Description("Разбор результата")]
            Parsing = 5,
            [Description("Выполнено")]
            OK = 6
        }
    }
}
