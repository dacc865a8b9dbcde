using System;
using System.Collections.Generic;

namespace ZALVATIA
{
	// The ZALVATIA-qualified face of the global EnumHelper.
	public static class EnumHelper
	{
		public static IList<string> EnumNames(Type enumType)
		{
			return global::EnumHelper.EnumNames(enumType);
		}
	}
}
