/*
 * Builds, loads and forwards calls to a separately compiled proxy assembly. The static constructor
 * runs once per type. It regenerates the DLL beside the executing assembly from a template beside
 * the application executable when the DLL is missing or older than the template. It then resolves
 * four parameterless methods on a fixed type and creates one shared instance. The instance methods
 * only invoke those cached methods on that shared instance, so any failure during setup surfaces
 * as a TypeInitializationException on first use of the class.
 */
using Microsoft.CSharp;
using System;
using System.Reflection;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// This is a proxy class to invoke dynamically generated dll
/// </summary>
namespace Subassembly
{
	internal class CH_DE_Kabelkanalformstein_dreizuegig_V2020
	{
		/// <summary>
		/// Shared by every instance of this class; set once by InitializeMethods and null until
		/// then.
		/// </summary>
		private static object _subassemblyProxy = null;
		private static MethodInfo _DrawMethod = null;
		private static MethodInfo _GetLogicalNamesMethod = null;
		private static MethodInfo _GetInputParametersMethod = null;
		private static MethodInfo _GetOutputParametersMethod = null;

		static CH_DE_Kabelkanalformstein_dreizuegig_V2020()
		{
			
			string currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string dllFile = Path.Combine( currentDirectory, "b3db591f7a1045bb996998c7245ee3ef_Proxy.dll");
			
			string applicationDirectory = Path.GetDirectoryName(Application.ExecutablePath);
			string templateFile = Path.Combine(applicationDirectory, "ProxyDllTemplate.tpl");
			
			//Recompile the assemble if dll doesn't exist or DLL is out of date
			bool isRecompile = false;
			// When the DLL is missing, the template is read unconditionally below, so the template
			// must exist then; a DLL present without a template is loaded as it is.
			if( !File.Exists(dllFile) )
				isRecompile = true;
			else
			{
				if( File.Exists(templateFile) )
				{
					DateTime dllLastTime = File.GetLastWriteTime(dllFile);
					DateTime templateLastTime = File.GetLastWriteTime(templateFile);
					// Only a strictly older DLL is rebuilt; equal timestamps keep the existing
					// one.
					if( dllLastTime < templateLastTime )//Template has been updated
						isRecompile = true;
				}
				else//Proxy dll has been generated, but the template file doesn't exist
				{
					//Won't recompile, load the existing dll
				}
			}
			
			if( isRecompile )
			{
				//Get codes
				string codes = File.ReadAllText( templateFile ).Replace("%SubassemblyClassName_Proxy%", "CH_DE_Kabelkanalformstein_dreizuegig_V2020");
				
				// Replace substitutes every occurrence of each placeholder in the template text.
				codes = codes.Replace("%XamlFileName_Proxy%", "b3db591f7a1045bb996998c7245ee3ef");
				
				codes = codes.Replace("%Version_Proxy%", "13.0.613.0");
				
				//Get the assemblies referenced
				string[] assembliesReferenced = new string[]
					{
						"System.Windows.Forms.dll",

						"Microsoft.CSharp.dll",

						"System.dll"
					};
				
				//Compile codes
				if( File.Exists(dllFile) )
					File.Delete(dllFile);
				// The old file is deleted first so the compiler writes a fresh DLL at the same
				// path; a compile error throws here, before InitializeMethods runs.
				CompileCodes(codes, assembliesReferenced, dllFile);
                
                
			}
            
			//Initialize MethodInfo
			InitializeMethods(dllFile);
		}

		private static void InitializeMethods(string dllFile)
		{
			// The catch only rethrows, keeping the original stack trace.
			try
			{
				//Get _subassemblyProxy
				Assembly SubAssembly = Assembly.LoadFrom(dllFile);
				// Passing true makes GetType throw if the type is absent, while GetMethod returns
				// null for a missing name, which only fails later at Invoke.
				Type commandHandler = SubAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.CH_DE_Kabelkanalformstein_dreizuegig_V2020", true);
				_DrawMethod = commandHandler.GetMethod("Draw");
				_GetLogicalNamesMethod = commandHandler.GetMethod("GetLogicalNames");
				_GetInputParametersMethod = commandHandler.GetMethod("GetInputParameters");
				_GetOutputParametersMethod = commandHandler.GetMethod("GetOutputParameters");
				// Needs a public parameterless constructor on the loaded type.
				_subassemblyProxy = Activator.CreateInstance(commandHandler);
			}
			catch( System.Exception )
			{
				//Error happens
				throw;
			}
		}

		private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
		{
			//Create compiler parameters
			CompilerParameters parameters = new CompilerParameters(assembliesReferenced, outputDLLPath, /*generate debug info*/true);
			parameters.GenerateExecutable = false;

			using(CSharpCodeProvider codeProvider = new CSharpCodeProvider())
			{
				//Compile codes from string
				CompilerResults result = codeProvider.CompileAssemblyFromSource(parameters, sourceCodes);
				// Only errors abort; warnings are ignored.
				if( result.Errors.HasErrors )
				{
				    throw new System.ApplicationException("Failed to compile assembly from source!"+result.Errors.ToString());
				}
			}
		}

		public void Draw()
		{
			// Exceptions thrown by the target reach the caller wrapped in
			// TargetInvocationException.
			_DrawMethod.Invoke(_subassemblyProxy, null);
		}
		
		public void GetLogicalNames()
		{
			_GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
		}
		
		public void GetOutputParameters()
		{
			_GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
		}
		
		public void GetInputParameters()
		{
			// Same forwarding as Draw; any return value of the target is discarded.
			_GetInputParametersMethod.Invoke(_subassemblyProxy, null);
		}
	}
}
