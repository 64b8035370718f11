namespace SyriVik.eXplorer.Service
{
  using System.IO;

  /// <summary>
  /// Abstraction over file operations, so callers can be tested without the real disk.
  /// </summary>
  public interface IFileSystem
  {
    /// <summary>
    /// Creates the text.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    StreamWriter CreateText(string path);

    /// <summary>
    /// Copies all.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <param name="dest">The dest.</param>
    void CopyAll(DirectoryInfo source, DirectoryInfo dest);

    /// <summary>
    /// Reads all text.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    string ReadAllText(string path);

    /// <summary>
    /// Deletes the old files.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="searchPattern">The search pattern.</param>
    /// <param name="days">The days.</param>
    void DeleteOldFiles(string path, string searchPattern, int days);

    /// <summary>
    /// Takes the same arguments as DeleteOldFiles: a folder, a search pattern and an age in days.
    /// </summary>
    void DeleteOldFilesLazy(string path, string searchPattern, int days);
  }
}
