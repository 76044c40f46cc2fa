/*
 * Request body shapes for a Firebase Cloud Messaging push: target device tokens in
 * registration_ids, a visible notification title and body, and four free string data entries.
 */
namespace FendaFen.Portable.Models
{
    public class FCMBody
    {
        public string[] registration_ids { get; set; }
        public FCMNotification notification { get; set; }
        public FCMData data { get; set; }
    }

    public class FCMNotification
    {
        public string body { get; set; }
        public string title { get; set; }
    }

    public class FCMData
    {
        public string key1 { get; set; }
        public string key2 { get; set; }
        public string key3 { get; set; }
        public string key4 { get; set; }
    }
}
