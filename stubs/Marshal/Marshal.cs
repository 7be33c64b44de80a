// Stand-in for System.Runtime.InteropServices.Marshal inside BusinessLogic.dll: the server
// client libraries here are plain managed stand-ins, and the real ReleaseComObject throws on
// any object that is not a COM object.
namespace Caltavio.BusinessLogic
{
	internal static class Marshal
	{
		public static int ReleaseComObject(object o)
		{
			if (o != null && System.Runtime.InteropServices.Marshal.IsComObject(o))
			{
				return System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
			}
			return 0;
		}

		public static int GetHRForException(System.Exception e)
		{
			return System.Runtime.InteropServices.Marshal.GetHRForException(e);
		}
	}
}
