/*
 * Mutable pair of a reader URL and its description, with no change notification.
 */
namespace Alnotor.RFID.KIZ.WPF.DataModels
{
    public class ReaderDataModel
    {
        public ReaderDataModel(string url, string description)
        {
            Url = url;
            Description = description;
        }

        public string Url { get; set; }

        public string Description { get; set; }
    }
}
