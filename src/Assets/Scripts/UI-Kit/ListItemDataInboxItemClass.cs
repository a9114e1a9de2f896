/*
 * Wraps one inbox item so it can be shown as a list row.
 */
using UnityEngine;

public class ListItemDataInboxItemClass : ListItemDataBaseClass
{
	public InboxItemClass InboxItem;

	public ListItemDataInboxItemClass(InboxItemClass inInboxItem)
	{
		InboxItem = inInboxItem;
	}
}
