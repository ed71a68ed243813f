// Stand-in for Xamarin.Android's Java bindings: Java.Lang (Throwable, Exception, Thread) and Java.IO (File over System.IO, IOException, FileNotFoundException).
using System;
using System.IO;

namespace Java.Lang
{
    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public class Thread
    {
        [ThreadStatic]
        static Thread current;

        Thread()
        {
        }

        // The same wrapper for the same OS thread, so `==` compares threads as on Android.
        public static Thread CurrentThread()
        {
            return current ?? (current = new Thread());
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }

    public class File : IDisposable
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        // Java semantics: a null parent is the child alone, an empty child is the parent.
        public File(File parent, string child)
        {
            Path = parent == null ? child : string.IsNullOrEmpty(child) ? parent.Path : parent.Path.TrimEnd('/') + "/" + child.TrimStart('/');
        }

        public virtual string Path { get; }

        public bool Exists()
        {
            return System.IO.File.Exists(Path) || Directory.Exists(Path);
        }

        // True only when the directory was created now.
        public bool Mkdirs()
        {
            if (Exists())
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(Path);
                return true;
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        // False when the file exists; Java's IOException when its folder is missing.
        public bool CreateNewFile()
        {
            try
            {
                using (new FileStream(Path, FileMode.CreateNew))
                {
                }
                return true;
            }
            catch (DirectoryNotFoundException e)
            {
                throw new IOException(e.Message);
            }
            catch (System.IO.IOException) when (Exists())
            {
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
