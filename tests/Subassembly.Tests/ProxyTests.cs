/*
 * Tests a subassembly that, when Civil3D.exe loads it and calls its four methods, compiles a proxy
 * DLL from ProxyDllTemplate.tpl and forwards each call to it. Each test copies the loader, the
 * subassembly and the template into a fresh temporary folder, runs the loader there under mono,
 * and checks the exit code and the printed output. Because the folder is new, each test starts
 * with no proxy on disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Subassembly.Tests
{
	// The static constructor runs once a process: each test starts the Civil 3D stand-in in a folder of its own.
	public class ProxyTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly string _template;
		private readonly string _proxy;

		public ProxyTests()
		{
			Directory.CreateDirectory(_folder);
			foreach( string file in new string[] { "Civil3D.exe", "Subassembly.dll", "ProxyDllTemplate.tpl" } )
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_folder, file));
			_template = Path.Combine(_folder, "ProxyDllTemplate.tpl");
			_proxy = Path.Combine(_folder, "b3db591f7a1045bb996998c7245ee3ef_Proxy.dll");
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		private string Run(bool succeeds)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "Civil3D.exe Subassembly.dll Subassembly.CH_DE_Kabelkanalformstein_dreizuegig_V2020");
			start.WorkingDirectory = _folder;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			using( Process process = Process.Start(start) )
			{
				// Output is standard output followed by standard error, and it serves as the
				// assertion message.
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				// Passes only when a zero exit code matches the expected outcome.
				Assert.True(succeeds == (process.ExitCode == 0), output);
				return output;
			}
		}

		[Fact]
		public void FirstRunCompilesTheProxyAndForwardsTheFourCalls()
		{
			string output = Run(true);
			Assert.True(File.Exists(_proxy));
			// Each forwarded call prints its method name followed by this line.
			string names = " CH_DE_Kabelkanalformstein_dreizuegig_V2020 b3db591f7a1045bb996998c7245ee3ef.xaml 13.0.613.0\n";
			Assert.Equal("GetLogicalNames" + names + "GetInputParameters" + names + "GetOutputParameters" + names + "Draw" + names, output);
		}

		[Fact]
		public void ProxyIsReusedUntilTheTemplateIsNewer()
		{
			Run(true);
			File.WriteAllText(_template, File.ReadAllText(_template).Replace("%Version_Proxy%", "%Version_Proxy% rebuilt"));
			// Setting the template's write time a minute before or after the proxy's decides
			// whether the proxy is stale, without waiting.
			File.SetLastWriteTime(_template, File.GetLastWriteTime(_proxy).AddMinutes(-1));
			Assert.DoesNotContain("rebuilt", Run(true));
			File.SetLastWriteTime(_template, File.GetLastWriteTime(_proxy).AddMinutes(1));
			Assert.Contains("Draw CH_DE_Kabelkanalformstein_dreizuegig_V2020 b3db591f7a1045bb996998c7245ee3ef.xaml 13.0.613.0 rebuilt", Run(true));
			File.Delete(_template);
			// With the template gone, the run still succeeds and loads the rebuilt proxy already
			// on disk.
			Assert.Contains("rebuilt", Run(true));
		}

		[Fact]
		public void BrokenOrMissingTemplateStopsTheRun()
		{
			File.WriteAllText(_template, "not C#");
			Assert.Contains("Failed to compile assembly from source!", Run(false));
			File.Delete(_template);
			// With neither a template nor a proxy, the run fails with FileNotFoundException.
			Assert.Contains("FileNotFoundException", Run(false));
			File.WriteAllText(_template, "public class X { }");
			Assert.Contains("TypeLoadException", Run(false));
		}
	}
}
