// The shop's message popups. The list items name its message type only through a using alias.
public class PopupMessageClass
{
	public class PopupMessage
	{
	}
}
