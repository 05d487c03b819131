/*
 * Tests the RegisterDll helpers in this process and the RegisterDependencies program run under
 * mono, judged by their log output, exit code and registry effects. Each log check records the log
 * text before acting and keeps only what was appended after it, so output from earlier runs or
 * tests does not affect the asserts. The program test points MONO_REGISTRY_PATH at a folder under
 * the temp path, then reads the component folders written there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Evratra.Secretary.RegisterDependencies.Tests
{
    /// <summary>
    /// Run by `make test`, with the stand-ins of stubs/ and a registry folder of the tests' own.
    /// </summary>
    public class RegisterDependenciesTests
    {
        private static string ReadLog(string folder)
        {
            // An absent log gives an empty string, so a later Substring of its length 0 keeps the
            // whole new log.
            string file = Path.Combine(folder, "RegisterDependencies.log");
            if (!File.Exists(file))
            {
                return "";
            }
            // FileShare.ReadWrite lets the read open the file even while the logger still holds it
            // open for writing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void StartRegistersTheThreeComponents()
        {
            // Climbs four folders from the test output folder to reach the program's build folder.
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/bin/Debug/net48/");
            string registry = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string before = ReadLog(program);
            // The quotes keep the program path one argument if it contains spaces.
            var start = new ProcessStartInfo("mono", "\"" + program + "RegisterDependencies.exe\"") { UseShellExecute = false };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;

            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }

            // Relies on the log only growing between the two reads.
            string log = ReadLog(program).Substring(before.Length);
            Assert.Contains("|TRACE|Evratra.Secretary.BlackBox.LLog|Register OCX", log);
            Assert.DoesNotContain("|ERROR|", log);
            // Folder names are sorted before comparison, so the expected names are listed in
            // sorted order.
            Assert.Equal(new[] { "{00460182-9e5e-11d5-b7c8-b8269041dd57}", "{2e9178c0-d804-4a93-b55d-3fff54b95ff1}", "{5d1c3e2a-7b4f-4c60-9a8e-0f2b6d4c1e93}" },
                Array.ConvertAll(Directory.GetDirectories(registry + "/ClassesRoot/clsid"), Path.GetFileName).OrderBy(name => name));
        }

        [Fact]
        public void RegisterCOMDllCreatesTheComponentsKey()
        {
            const string key = "CLSID\\{2E9178C0-D804-4A93-B55D-3FFF54B95FF1}";
            // Checking that the key is absent first means a pass shows RegisterCOMDll created it.
            Assert.Null(Registry.ClassesRoot.OpenSubKey(key));

            RegisterDll.RegisterCOMDll("ComUtilities.dll");

            Assert.NotNull(Registry.ClassesRoot.OpenSubKey(key));
        }

        [Fact]
        public void RegisterCOMDllOfAMissingFileLogsTheFailure()
        {
            string before = ReadLog(AppDomain.CurrentDomain.BaseDirectory);

            RegisterDll.RegisterCOMDll("missing.dll");

            string log = ReadLog(AppDomain.CurrentDomain.BaseDirectory).Substring(before.Length);
            Assert.Contains("|ERROR|Evratra.Secretary.BlackBox.LLog|Value cannot be null.", log);
        }

        [Fact]
        public void RegisterCOMDllLogsAFailedRegistrationAndFreesTheModule()
        {
            string before = ReadLog(AppDomain.CurrentDomain.BaseDirectory), store = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", null);

            RegisterDll.RegisterCOMDll("dsoframer.ocx");

            // Restored before the asserts, so a failing assert does not leave the variable cleared
            // for other tests.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", store);
            Assert.Contains("|ERROR|", ReadLog(AppDomain.CurrentDomain.BaseDirectory).Substring(before.Length));
            // /proc/self/maps lists the files mapped into this process, so the name's absence
            // shows the module was unloaded.
            Assert.DoesNotContain("dsoframer.ocx", File.ReadAllText("/proc/self/maps"));
        }

        [Fact]
        public void IsDllRegisteredTellsWhetherTheFileLoads()
        {
            Assert.True(RegisterDll.IsDllRegistered("Redemption.dll"));
            Assert.False(RegisterDll.IsDllRegistered("missing.dll"));
        }
    }
}
