// Stand-in for Xamarin.Android: Android.Database cursors (one row over a local file, see ContentResolver) and Android.Provider.MediaStore.
using System;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToNext();

        int GetColumnIndex(string columnName);

        string GetString(int columnIndex);

        void Close();
    }

    /// <summary>
    /// Holds one row, passed to the constructor, unlike Android's MatrixCursor, which takes rows
    /// through addRow; MoveToNext is true only once.
    /// </summary>
    internal sealed class MatrixCursor : ICursor
    {
        readonly string[] columns;
        readonly object[] row;
        int position = -1;

        public MatrixCursor(string[] columns, object[] row)
        {
            this.columns = columns;
            this.row = row;
        }

        public bool MoveToNext()
        {
            return ++position == 0;
        }

        public int GetColumnIndex(string columnName)
        {
            return Array.IndexOf(columns, columnName);
        }

        public string GetString(int columnIndex)
        {
            return row[columnIndex]?.ToString();
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Android.Provider
{
    public sealed class MediaStore
    {
        public sealed class Images
        {
            public sealed class Media
            {
                public static Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }
}
