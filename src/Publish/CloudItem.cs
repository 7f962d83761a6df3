/*
 * Turns a FileDescription from the service into display values: a permission image, file name,
 * size text, date text and path. All are set in the constructor, and only Permission can be
 * replaced afterwards.
 */
using CalleVik.Service;
using static CalleVik.Utils;

namespace CalleVik.Publish
{
  public class CloudItem
  {
    private Eto.Drawing.Image _permission;
    private string _path;
    private string _file;
    private string _size;
    private string _date;

    public Eto.Drawing.Image Permission
    {
      get { return _permission; }
      set { _permission = value; }
    }

    public string File
    {
      get { return _file; }
      private set { _file = value; }
    }

    public string Path
    {
      get { return _path; }
      private set { _path = value; }
    }

    public string Size
    {
      get { return _size; }
      private set { _size = value; }
    }

    public string Date
    {
      get { return _date; }
      private set { _date = value; }
    }

    public CloudItem(FileDescription fileDescription)
    {
      // Either flag, Private or ReadOnly, selects the read-only image; only a file with both flags
      // false gets the read-write image.
      Permission = fileDescription.Private || fileDescription.ReadOnly ? Eto.Drawing.Bitmap.FromResource(D_PR_READONLY) : Eto.Drawing.Bitmap.FromResource(D_PR_WRITEANDREAD);
      File = GetStringPreToken(fileDescription.Name, "/");
      Size = ConvertToMB(fileDescription.Size) + " MB";
      Date = ConvertUnixTimeStamp(fileDescription.Date);
      Path = fileDescription.Path;
    }
  }
}
