/*
 * Holds one row of a reference list, built from either a StreamReference or a CloudItem, and keeps
 * the raw path, file and flag values next to the display strings shown for them. The boolean and
 * string forms of the active and visible state are separate fields, so a caller that sets one must
 * also set the other.
 */
using CalleVik.Stream;
using static CalleVik.Utils;

namespace CalleVik.Publish
{
  public class ReferenceItem
  {
    private string _filePath;
    private string _fileName;
    private bool _isActive;
    private bool _isVisible;
    private string _name;
    private string _act;
    private string _vis;
    private string _del;

    public string _path
    {
      get { return _filePath; }
      private set { _filePath = value; }
    }

    public string _file
    {
      get { return _fileName; }
      private set { _fileName = value; }
    }

    public bool _active
    {
      get { return _isActive; }
      set { _isActive = value; }
    }

    public bool _visible
    {
      get { return _isVisible; }
      set { _isVisible = value; }
    }

    public string Name
    {
      get { return _name; }
      private set { _name = value; }
    }

    public string Active
    {
      get { return _act; }
      set { _act = value; }
    }

    public string Visible
    {
      get { return _vis; }
      set { _vis = value; }
    }

    public string Delete
    {
      get { return _del; }
      private set { _del = value; }
    }

    public ReferenceItem(StreamReference streamReference)
    {
      // The active and visible flags come from positions 0 and 1 of the same Action value.
      bool act = GetByteSetting(streamReference.Action, 0);
      bool vis = GetByteSetting(streamReference.Action, 1);

      _path = streamReference.Path;
      _file = streamReference.File;
      _active = act;
      _visible = vis;
      Name = streamReference.File + D_IU_HIGHLIGHT + streamReference.Path;
      Active = act ? D_IU_TRUE : D_IU_FALSE;
      Visible = vis ? D_IU_TRUE : D_IU_FALSE;
      Delete = D_IU_DELETE;
    }

    /// <summary>
    /// A cloud file with no stored reference starts inactive and visible, and the display strings
    /// below match these defaults.
    /// </summary>
    public ReferenceItem(CloudItem cloudItem)
    {
      _path = cloudItem.Path;
      _file = cloudItem.File;
      _active = false;
      _visible = true;
      Name = cloudItem.File + D_IU_HIGHLIGHT + cloudItem.Path;
      Active = D_IU_FALSE;
      Visible = D_IU_TRUE;
      Delete = D_IU_DELETE;
    }
  }
}
