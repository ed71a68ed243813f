/*
 * Declares a subscribe method and two barcode message handlers, plus an enum whose two values
 * match the handler names.
 */
namespace Titan.Services
{
    public enum MessageSender
    {
        ZebraBarcode,
        ZebraBarcodeCallBack
    }

    public interface IMessageSender
    {
        void MessageSenderSubscribe();
        void ZebraBarcode(string data, string type, string source);
        void ZebraBarcodeCallBack(string arg);
    }
}
