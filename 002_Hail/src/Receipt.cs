/// <summary>
/// Empty type with no members, carrying no data or behavior here.
/// </summary>
public class Receipt
{
}
