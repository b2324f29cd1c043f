using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LordeVio.Tests
{
    /// <summary>
    /// Builds stubs/LocalServer once per test run, starts it on a free port of 127.0.0.1 with a
    /// temporary content folder, and points LORDEVIO_SERVER_URL at it, so the fixed server
    /// addresses of the code reach it. Tests put the files the server should offer into
    /// ContentFolder (the server reads the folder on every request).
    /// </summary>
    internal static class LocalServer
    {
        public const string ElevenLabsKey = "test-elevenlabs-key";
        private static readonly Lazy<Task<string>> Started = new(StartAsync);

        public static string ContentFolder { get; } = Directory.CreateTempSubdirectory("lordevio-server-").FullName;

        /// <summary>Returns the server's base address once it listens.</summary>
        public static Task<string> EnsureStartedAsync() => Started.Value;

        /// <summary>Writes a file of the given size under ContentFolder and returns its bytes.</summary>
        public static byte[] AddFile(string relativePath, int size)
        {
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            string path = Path.Combine(ContentFolder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllBytes(path, bytes);
            return bytes;
        }

        private static async Task<string> StartAsync()
        {
            string repo = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "stubs", "LocalServer", "LocalServer.csproj")))
                repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar)) ?? throw new InvalidOperationException("stubs/LocalServer not found");
            string output = ContentFolder + "-bin";

            var build = Start("build", Path.Combine(repo, "stubs", "LocalServer"), "-o", output, "-nologo", "-nodeReuse:false", "-p:UseSharedCompilation=false");
            var buildErrors = build.StandardError.ReadToEndAsync();
            string buildLog = await build.StandardOutput.ReadToEndAsync() + await buildErrors;
            await build.WaitForExitAsync();
            if (build.ExitCode != 0) throw new InvalidOperationException("LocalServer build failed:\n" + buildLog);

            // --parent-pid makes the server stop with this test run even when the run ends without
            // its exit handlers.
            var server = Start(Path.Combine(output, "LocalServer.dll"), "--urls", "http://127.0.0.1:0",
                "--content", ContentFolder, "--elevenlabs-key", ElevenLabsKey, "--parent-pid", Environment.ProcessId.ToString());
            AppDomain.CurrentDomain.ProcessExit += (_, _) =>
            {
                try { server.Kill(true); } catch { }
                try { Directory.Delete(ContentFolder, true); Directory.Delete(output, true); } catch { }
            };

            // ASP.NET Core prints "Now listening on: http://127.0.0.1:<port>" once it is bound.
            var listening = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            server.OutputDataReceived += (_, e) =>
            {
                int at = e.Data?.IndexOf("Now listening on: ", StringComparison.Ordinal) ?? -1;
                if (at >= 0) listening.TrySetResult(e.Data!.Substring(at + "Now listening on: ".Length).Trim());
            };
            server.Exited += (_, _) => listening.TrySetException(new InvalidOperationException("LocalServer exited: " + server.StandardError.ReadToEnd()));
            server.EnableRaisingEvents = true;
            server.BeginOutputReadLine();

            string url = await listening.Task.WaitAsync(TimeSpan.FromSeconds(60));
            Environment.SetEnvironmentVariable("LORDEVIO_SERVER_URL", url);
            return url;
        }

        private static Process Start(params string[] args)
        {
            var psi = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            foreach (var a in args) psi.ArgumentList.Add(a);
            // The test host may carry MSBuild settings of the outer build; the stub's build gets its own.
            foreach (var key in psi.Environment.Keys.Where(k => k.StartsWith("MSBuild", StringComparison.OrdinalIgnoreCase)).ToList())
                psi.Environment.Remove(key);
            return Process.Start(psi)!;
        }
    }
}
