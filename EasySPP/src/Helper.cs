using System;
using System.Globalization;
using System.IO;
using System.Windows;

namespace EasySPP
{
    public static class Helper
    {
        // folder of the per-module XML files, ending in a separator; created when missing
        public static string GetUserAppDataPath()
        {
            // The trailing separator lets callers append a file name by plain concatenation.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EasySPP") + Path.DirectorySeparatorChar;
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(path);
            return path;
        }

        // runs the action on the object's dispatcher: at once on its thread, else queued there
        public static void Dispatch(this DependencyObject o, Action action)
        {
            if (o.Dispatcher.CheckAccess())
                action();
            else
                o.Dispatcher.BeginInvoke(action);
        }
    }

    public static class HexEncoding
    {
        // "c0:11:18" -> { 0xc0, 0x11, 0x18 }
        public static byte[] GetBytes(string hex)
        {
            // byte.Parse throws FormatException on an empty or non-hex part and OverflowException
            // above ff; callers catch both.
            string[] parts = hex.Split(':');
            byte[] bytes = new byte[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                bytes[i] = byte.Parse(parts[i], NumberStyles.HexNumber);
            return bytes;
        }
    }
}
