// Stand-in for Boo.Lang, the runtime of the Boo language that the engine shipped; no registry
// serves it. Only the coercion the scripts call.
using System;

namespace Boo.Lang.Runtime
{
	public static class RuntimeServices
	{
		/// <summary>The value when it already is of that type, else converted to it.</summary>
		public static object Coerce(object value, Type toType)
		{
			return value == null || toType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, toType);
		}
	}
}
