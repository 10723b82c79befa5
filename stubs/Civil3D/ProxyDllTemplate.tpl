// Stand-in for the ProxyDllTemplate.tpl that Civil 3D ships: each method says that it was called.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
	public class %SubassemblyClassName_Proxy%
	{
		private static void Called(string method)
		{
			Console.WriteLine(method + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy%.xaml %Version_Proxy%");
		}

		public void GetLogicalNames()
		{
			Called("GetLogicalNames");
		}

		public void GetInputParameters()
		{
			Called("GetInputParameters");
		}

		public void GetOutputParameters()
		{
			Called("GetOutputParameters");
		}

		public void Draw()
		{
			Called("Draw");
		}
	}
}
