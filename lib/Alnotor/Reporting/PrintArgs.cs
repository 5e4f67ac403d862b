using System.IO;
using System.Printing;
using System.Text;

namespace Alnotor.Reporting
{
    /// <summary>
    /// Выбранный принтер и его настройки печати; их можно сохранить и печатать с ними без диалога.
    /// </summary>
    public class PrintArgs
    {
        /// <summary>
        /// Полное имя принтера для показа.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Имя очереди печати на сервере.
        /// </summary>
        public string PrinterName { get; set; }

        /// <summary>
        /// Сервер печати; пусто - этот компьютер.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Настройки печати (PrintTicket) в XML.
        /// </summary>
        public string PrintTicketXml { get; set; }

        internal static PrintArgs From(PrintQueue queue, PrintTicket ticket)
        {
            using (var reader = new StreamReader(ticket.GetXmlStream()))
            {
                return new PrintArgs
                {
                    Name = queue.FullName,
                    PrinterName = queue.Name,
                    ServerName = queue.HostingPrintServer.Name,
                    PrintTicketXml = reader.ReadToEnd(),
                };
            }
        }

        internal PrintQueue GetPrintQueue()
        {
            var server = string.IsNullOrEmpty(ServerName) ? new LocalPrintServer() : new PrintServer(ServerName);
            return server.GetPrintQueue(PrinterName);
        }

        internal PrintTicket GetPrintTicket(PrintQueue queue)
        {
            return string.IsNullOrEmpty(PrintTicketXml)
                ? queue.UserPrintTicket ?? queue.DefaultPrintTicket
                : new PrintTicket(new MemoryStream(Encoding.UTF8.GetBytes(PrintTicketXml)));
        }
    }
}
