/*
 * Wraps the url data for one news list row.
 */
using UnityEngine;
using System;

public class ListItemDataNewsClass : ListItemDataBaseClass
{
	public String UrlData;

	public ListItemDataNewsClass(String inUrlData)
	{
		UrlData = inUrlData;
	}
}
