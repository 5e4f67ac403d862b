/*
 * Extension that returns an enum value's DescriptionAttribute text, falling back to the value's
 * name when its field has no such attribute.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
	public static class EnumHelper
	{
		public static string GetDescription(this Enum value)
		{
			var da = (DescriptionAttribute[])(value.GetType().GetField(value.ToString())).GetCustomAttributes(typeof(DescriptionAttribute), false);
			return da.Length > 0 ? da[0].Description : value.ToString();
		}
	}
}
