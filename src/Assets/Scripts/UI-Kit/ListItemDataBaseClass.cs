/// <summary>
/// Empty common base type, so a list row can hold any kind of item data.
/// </summary>
public class ListItemDataBaseClass
{
}
