// Stand-in for Civil 3D, the CAD system that loads the subassembly: it creates the class
// that the tool catalog names and calls its four methods, as Civil 3D does. Nothing more.
using System;
using System.Reflection;

namespace Civil3D
{
	internal static class Program
	{
		// args[0]: the subassembly DLL's path; args[1]: the class's full name
		private static void Main(string[] args)
		{
			Type type = Assembly.LoadFrom(args[0]).GetType(args[1], true);
			object subassembly = Activator.CreateInstance(type);
			foreach( string method in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" } )
				type.GetMethod(method).Invoke(subassembly, null);
		}
	}
}
