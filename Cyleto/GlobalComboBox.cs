/*
 * Plain data holder pairing an integer Id with Contents and Note text, filled through the
 * constructor or the settable properties.
 */
namespace Cyleto;

public class GlobalComboBox
{
    public GlobalComboBox() { }

    public GlobalComboBox(int id, string contents, string note)
    {
        Id = id;
        Contents = contents;
        Note = note;
    }

    public int Id { get; set; }
    public string Contents { get; set; }
    public string Note { get; set; }
}
