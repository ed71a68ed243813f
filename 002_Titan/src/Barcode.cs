/*
 * Holds the most recently scanned code as one shared Barcode and notifies subscribers whenever it
 * is replaced. NewCode builds a fresh, unprocessed instance and assigns it through the Instance
 * setter, which stores it and then raises Changed. Handlers receive the new instance both as the
 * sender and in the event arguments. LastCode returns the current instance, creating an empty one
 * on the first read.
 */
using System;

namespace Titan
{
    public class Barcode
    {
        public class BarcodeEventArgs : EventArgs
        {
            /// <summary>
            /// Read when the arguments are constructed, which OnChanged does only after the new
            /// instance is stored, so it refers to the barcode that raised the event.
            /// </summary>
            public Barcode result = Barcode.Instance;
        }

        static Barcode InstanceField;

        string codeField;
        string typeField;
        string sourceField;
        string senderField;
        bool processedField;

        public static event EventHandler<BarcodeEventArgs> Changed;

        public static void OnChanged()
        {
            Changed?.Invoke(Instance, new BarcodeEventArgs());
        }

        public static void NewCode(string code, string type, string source, string sender)
        {
            Instance = new Barcode() { code = code, type = type, source = source, sender = sender, processed = false };
        }

        public static Barcode LastCode()
        {
            return Instance;
        }

        static Barcode Instance
        {
            get
            {
                if (InstanceField == null)
                {
                    InstanceField = new Barcode();
                }
                return InstanceField;
            }
            set
            {
                InstanceField = value;
                OnChanged();
            }
        }

        public Barcode()
        {
            codeField = string.Empty;
            typeField = string.Empty;
            sourceField = string.Empty;
        }

        public string code
        {
            get { return this.codeField; }
            private set { this.codeField = value; }
        }

        public string type
        {
            get { return this.typeField; }
            private set { this.typeField = value; }
        }

        public string source
        {
            get { return this.sourceField; }
            private set { this.sourceField = value; }
        }

        public string sender
        {
            get { return this.senderField; }
            private set { this.senderField = value; }
        }

        public bool processed
        {
            get { return this.processedField; }
            // The only property with a public setter, so callers can mark the current code as
            // handled.
            set { this.processedField = value; }
        }
    }
}
