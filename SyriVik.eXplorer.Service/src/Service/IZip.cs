/*
 * Declares extracting the named zip file into the given folder.
 */
namespace SyriVik.eXplorer.Service
{
  public interface IZip
  {
    void ExtractZip(string zipFilename, string folder);
  }
}
