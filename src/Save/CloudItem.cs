namespace CalleVik.Save
{
    /// <summary>
    /// A row of SaveStream's cloud grid, filled by SaveStream from a FileDescription.
    /// </summary>
    public class CloudItem
    {
        public Eto.Drawing.Image Permission { get; set; }
        public string Name { get; set; }
        public string Size { get; set; }
        public string Date { get; set; }
    }
}
