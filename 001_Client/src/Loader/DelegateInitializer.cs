/*
 * Fills a type's static delegate fields by reflection over this assembly's manifest module.
 */
using System.Runtime.CompilerServices;
using System;
using System.Reflection;

namespace CyviNor.Client.Loader
{
	internal class DelegateInitializer
	{

		internal delegate void ProxyDelegate(object o);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void InitializeDelegates(int typeRowId)
		{
			// Adding the row to 0x2000000 gives a TypeDef token, so typeRowId picks a type of this
			// module by its table row.
			var localType = module.ResolveType(0x2000000 + typeRowId);
			foreach (var fieldInfo in localType.GetFields())
			{
				var methodInfo = (MethodInfo)module.ResolveMethod(fieldInfo.MetadataToken + 0x06000000);
				// Each field gets a delegate of that same type, bound to the method whose token is
				// the field's token plus 0x06000000.
				fieldInfo.SetValue(null, Delegate.CreateDelegate(localType, methodInfo));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DelegateInitializer()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static DelegateInitializer()
		{
			module = typeof(DelegateInitializer).Assembly.ManifestModule;
		}

		internal static System.Reflection.Module module;
	}
}
