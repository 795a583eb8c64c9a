using System.IO;

/// <summary>
/// A text log written to a file of a folder, which it creates when missing. An existing file is
/// never overwritten: the name gets a counter, "X.txt (1)", "X.txt (2)" and so on.
/// </summary>
public class FileLogger
{
    private StreamWriter writer;

    public FileLogger(string folder, string fileName)
    {
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, fileName);
        for (int num = 1; File.Exists(path); num++)
            path = Path.Combine(folder, string.Format("{0} ({1})", fileName, num));
        writer = new StreamWriter(path);
    }

    /// <summary>
    /// Writes the text as a line; with flush, it reaches the file at once. Nothing is written once
    /// the log is closed.
    /// </summary>
    public void write(string text, bool flush = false)
    {
        if (writer == null)
            return;
        writer.WriteLine(text);
        if (flush)
            writer.Flush();
    }

    public void closeLogFile()
    {
        if (writer != null)
            writer.Dispose();
        writer = null;
    }
}
