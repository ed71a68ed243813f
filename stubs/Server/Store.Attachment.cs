// Stand-in for the company's Titan server: the limit on an attachment's size (the attachments are in Store.Order.cs).
namespace Titan.Server
{
    public partial class Store
    {
        // The largest file Attachment/Create takes, in bytes.
        public int AttachmentMaxBytes { get; set; } = 20 * 1024 * 1024;
    }
}
